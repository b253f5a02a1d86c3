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
        // Two environments only the e-commerce views name: a test environment past the ones above,
        // and the one that selects the partner's development host.
        Alpha15,
        Dev,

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

        // The names of the shell's cloud services, by the hosts each selects (qal, e2e, prf, stgl, stgf).
        E2E = PTC,
        Prodint = QA,
        Sdecert = QA2,
        Vendelink = PTC,
        Prf = Perf,
        SteelLabs = STGL,
        Staging = STGF,

        // The three e-commerce vocabularies: the names that pick the partner's staging host take the
        // test and staging environments (and Alpha15), those that pick its development host Dev, and
        // the production names Prod, so that one setting picks the same partner host in all three.
        Alpha = QA, Alpha3 = QA2, Alpha4 = PTC, Alpha5 = Perf, Alpha7 = STGQ, Alpha11 = STGV, Alpha13 = STGF, Alpha14 = STGL,
        Demo = Dev, None = Prod,
        Stage = STGQ, PerfBeta = STGV, Rye = QA, Eagle = QA2, Wombat = PTC, Penguin = STGF, Dodo = STGL, Falcon = Alpha15,
        SAND = QA2, DIT = STGQ, PREPROD = PTC, ITG = STGV, DEV = STGF, PERF = Perf, ITTBUGBASH = STGL, ET = Alpha15,
        Dev_Bugbash = Dev, PROD = Prod,

        // The production names the PIN pad update checks (UpdatePinPadVM), which give those the
        // production EMV data (its Dev is the e-commerce one below).
        Int = Prod,
        Beta = Prod,
        P2 = Prod,
        Ie2 = Prod,
        Ie21 = Prod,
        Ie4 = Prod
    }
}
