namespace TalroVia
{
    /// <summary>
    /// Order step range of a seller's "已完成" list (step1..step2 of api/OrderEc/GetList).
    /// </summary>
    public static class EcOrderState
    {
        public const int WatingToProcess = 5;
        public const int Processed = 6;
    }
}
