// Stand-in for MicroStation's COM automation library MicroStationDGN: the enumerations, with only
// the members that the program uses. MicroStation is a CAD host that is not on these machines and
// is not rebuilt; on Windows the real interop replaces this project.
namespace MicroStationDGN
{
    public enum MsdV7Action
    {
        msdV7ActionAskUser,
    }

    public enum MsdConversionMode
    {
        msdConversionModePrompt,
    }

    public enum MsdDesignFileFormat
    {
        msdDesignFileFormatV8,
    }

    public enum MsdFillMode
    {
        msdFillModeNotFilled,
    }

    public enum MsdFontType
    {
        msdFontTypeMicroStation,
    }

    public enum MsdTextJustification
    {
        msdTextJustificationLeftCenter,
        msdTextJustificationRightCenter,
    }

    public enum MsdXDatumType
    {
        msdXDatumTypeString,
        msdXDatumTypeInt32,
    }
}
