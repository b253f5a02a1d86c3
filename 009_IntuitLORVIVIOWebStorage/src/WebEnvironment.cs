namespace Intuit.LORVIVIO.WebStorage
{
    /// <summary>
    /// Server environments the client can target; Prod is the default value 0.
    /// </summary>
    public enum WebEnvironment
    {
        Prod,
        PRDQ,
        PRDV,
        STGQ,
        STGV,
        QA,
        QA2,
        PTC,
        Perf,
        STGF,
        STGL
    }
}
