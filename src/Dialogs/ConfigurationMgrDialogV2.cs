using SoldaRix.Datas;


namespace SoldaRix.Dialogs
{
    /// <summary>
    /// The V3 manager under its older name.
    /// </summary>
    public class ConfigurationMgrDialogV2 : ConfigurationMgrDialogV3
    {
        public ConfigurationMgrDialogV2(SoldaRixWallAffectationsDatasV2 datas, SoldaRixDocument document) : base(datas, document)
        {
        }
    }
}
