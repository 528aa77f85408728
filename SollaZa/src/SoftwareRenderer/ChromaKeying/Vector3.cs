/*
 * Plain three-component float vector with public fields.
 */
namespace SollaZa.SoftwareRenderer.ChromaKeying
{
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }
}
