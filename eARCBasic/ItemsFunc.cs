namespace eARCBasic
{
    /// <summary>
    /// One TE function that a Tx test item runs (Modules.eARCTx's ItemFunc table): the direction,
    /// the function passed to eARCTE_core.TE_CallTxFunc, and its OTP number as hexadecimal text
    /// ("0", "1F"), which the module parses before the call.
    /// </summary>
    public class ItemsFunc
    {
        public string Dir { get; set; }

        public TxFunc_Indx Func_Indx { get; set; }

        public string OTP { get; set; }
    }
}
