using System;

namespace SollaZa.Rendering2
{
    public static class MathFunctions
    {
        public static float DegToRad(float degrees)
        {
            // Example: 180 degrees gives pi, about 3.1416.
            return degrees * (float)Math.PI / 180f;
        }
    }
}
