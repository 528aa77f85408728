namespace SollaZa.MVVMLib
{
    public delegate P GenerateProxyDelegate<S, P>(S source);

    public delegate S SourceFromProxyDelegate<S, P>(P proxy);
}
