// Stand-in for the DirectShowLib GUID tables: the DirectShow category, media type and format
// identifiers MediaSources compares against.
using System;

namespace DirectShowLib
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860bb310-5d01-11d0-bd3b-00a0c911ce86");
        public static readonly Guid AudioInputDevice = new Guid("33d9a762-90c8-11d0-bd43-00a0c911ce86");
    }

    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00aa00389b71");
        public static readonly Guid Audio = new Guid("73647561-0000-0010-8000-00aa00389b71");
        public static readonly Guid Interleaved = new Guid("73766169-0000-0010-8000-00aa00389b71");
    }

    public static class MediaSubType
    {
        public static readonly Guid DVSD = new Guid("64737664-0000-0010-8000-00aa00389b71");
        public static readonly Guid dvhd = new Guid("64687664-0000-0010-8000-00aa00389b71");
        public static readonly Guid dvsl = new Guid("6c737664-0000-0010-8000-00aa00389b71");
        public static readonly Guid PCM = new Guid("00000001-0000-0010-8000-00aa00389b71");
    }

    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("05589f80-c356-11ce-bf01-00aa0055595a");
        public static readonly Guid WaveEx = new Guid("05589f81-c356-11ce-bf01-00aa0055595a");
        public static readonly Guid DvInfo = new Guid("05589f84-c356-11ce-bf01-00aa0055595a");
        public static readonly Guid VideoInfo2 = new Guid("f72a76a0-eb0a-11d0-ace4-0000c0cc16ba");
    }
}
