// Stand-in for Apitron.PDF.Rasterizer.Configuration.RenderingSettings: the caller only passes a
// default instance; Docnet.Core renders with its own defaults.
namespace Apitron.PDF.Rasterizer.Configuration
{
    public class RenderingSettings
    {
    }
}
