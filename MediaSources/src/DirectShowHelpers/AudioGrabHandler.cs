/*
 * Declares a callback type that receives a DirectShow media sample with its media type and returns
 * an int status.
 */
using DirectShowLib;

namespace MediaSources.DirectShowHelpers
{
    delegate int AudioGrabHandler(
        IMediaSample sample, AMMediaType mediaType
    );
}
