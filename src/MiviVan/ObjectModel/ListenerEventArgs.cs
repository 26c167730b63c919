/*
 * Event argument naming which program function a listener should react to. The enum pairs start
 * and finish values for the longer operations with single values for the other functions.
 */
namespace MiviVan.ObjectModel
{
    public class ListenerEventArgs
    {
        public ProgramFunction Function { get; private set; }
        public ListenerEventArgs(ProgramFunction msg)
        {
            this.Function = msg;
        }
    }
    public enum ProgramFunction
    {
        PutLinksStart,
        PutLinksFinish,
        OpenDocListStart,
        OpenDocListFinish,
        OpenControlPanel,
        LinkVerStart,
        LinkVerFinish,
        JalrelixSearchHyperlinksDeleted,
        CheckDocsOpen,
        CheckDocsStart,
        CheckDocsFinish,
        OpenLevels,
        OpenProfile,
        OpenVersionChoise,
        OpenVersionPremiumChoise,
        VersionPremiumConfirm
    }
}
