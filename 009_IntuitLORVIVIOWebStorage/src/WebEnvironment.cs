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
        STGL,

        // The names the connection wizard's callers use, each with the environment whose URLs it selects.
        Production = Prod,
        ProductionReady = PRDQ,
        ProductionSandbox = PRDV,
        ProductionStaging = STGQ,
        Production_Legacy = STGV,
        Production_Final = STGF,
        Production_Last = STGL,
        Preproduction = Perf,
        Sandbox = QA,
        SandboxQA2 = QA2,
        SandboxE2E = PTC,

        // The production names the PIN pad update checks (UpdatePinPadVM), which give those the production EMV data.
        Int = Prod,
        Beta = Prod,
        Dev = Prod,
        P2 = Prod,
        Ie2 = Prod,
        Ie21 = Prod,
        Ie4 = Prod
    }
}
