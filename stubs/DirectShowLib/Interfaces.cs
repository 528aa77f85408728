// Stand-in for the DirectShowLib interfaces of the DirectShow device API: only the members
// MediaSources calls or implements; every method returns an HRESULT.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public enum PinDirection { Input, Output }

    public enum CDef { None = 0 }

    public interface IReferenceClock { }

    public interface IErrorLog { }

    public interface IMediaSample
    {
        int GetPointer(out IntPtr ppBuffer);
        int GetSize();
        int GetTime(out long pTimeStart, out long pTimeEnd);
        int GetMediaType(out AMMediaType ppMediaType);
        int GetActualDataLength();
    }

    public interface IPin
    {
        int QueryDirection(out PinDirection pPinDir);
        int EnumMediaTypes(out IEnumMediaTypes ppEnum);
        int ConnectionMediaType(AMMediaType pmt);
    }

    public interface IEnumPins
    {
        int Next(int cPins, IPin[] ppPins, IntPtr pcFetched);
    }

    public interface IEnumMediaTypes
    {
        int Next(int cMediaTypes, AMMediaType[] ppMediaTypes, IntPtr pcFetched);
    }

    [Guid("56a86895-0ad4-11ce-b03a-0020af0ba770")]
    public interface IBaseFilter
    {
        int EnumPins(out IEnumPins ppEnum);
    }

    public interface IGraphBuilder
    {
        int AddFilter(IBaseFilter pFilter, string pName);
        int Connect(IPin ppinOut, IPin ppinIn);
    }

    public interface IMediaControl
    {
        int Run();
    }

    public interface IMediaFilter
    {
        int SetSyncSource(IReferenceClock pClock);
    }

    public interface IAMStreamConfig
    {
        int SetFormat(AMMediaType pmt);
        int GetFormat(out AMMediaType pmt);
        int GetNumberOfCapabilities(out int piCount, out int piSize);
        int GetStreamCaps(int iIndex, out AMMediaType ppmt, IntPtr pSCC);
    }

    public interface IAMBufferNegotiation
    {
        int SuggestAllocatorProperties(AllocatorProperties pprop);
    }

    public interface ISampleGrabberCB
    {
        int SampleCB(double SampleTime, IMediaSample pSample);
        int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen);
    }

    public interface ISampleGrabber
    {
        int SetMediaType(AMMediaType pType);
        int SetBufferSamples(bool BufferThem);
        int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback);
    }

    public interface ICreateDevEnum
    {
        int CreateClassEnumerator(Guid pType, out IEnumMoniker ppEnumMoniker, CDef dwFlags);
    }

    [Guid("55272a00-42cb-11ce-8135-00aa004bb851")]
    public interface IPropertyBag
    {
        int Read(string pszPropName, out object pVar, IErrorLog pErrorLog);
    }

    public interface ISpecifyPropertyPages
    {
        int GetPages(out DsCAUUID pPages);
    }

    public interface IDVSplitter { }
}
