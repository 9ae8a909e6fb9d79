using System.Collections;
using System.Globalization;
using System.Text;

namespace ZalroTec
{
    /// <summary>
    /// Reads a plot data file: one record a line, its fields separated by commas, spaces or tabs.
    /// </summary>
    public class DataFileParser
    {
        /// <summary>
        /// The record codes in field 0. Codes 98 (soil table rows) and 87 (boring markers) are read
        /// as plain numbers by the drawing.
        /// </summary>
        public enum DrawingOperation : int
        {
            Error = -1,
            Header = 0,
            Border = 1,
            Profiles = 2,
            PhreaticSurface = 3,
            GeneralNotesAndLocation = 4,
            TextString = 5,
            HorizontalScale = 6,
            RightVerticalScale = 7,
            LeftVerticalScale = 8,
            LocationOfDataBoxAndData = 9,
            WedgeData = 10,
            WedgeDataLine = 11,
            WedgesAndCircles = 12,
            BoringLogLocationAndPlotVertical = 13,
            SoilPropertiesInStrata = 14,
            StandardNotes = 15,
            GeneralNotes = 16,
            CrossOverPoints = 17,
            Arrowheads = 18,
            SoilPropertiesTable = 19,
        }

        /// <summary>
        /// Returns one ArrayList of fields per record. A field is an int when it reads as one,
        /// else a double when it reads as a number, else its text; a field in double quotes is
        /// text and may hold spaces and commas. A line whose first field is not an integer (a
        /// blank line, a title) is not a record and is skipped.
        /// </summary>
        public static ArrayList OpenAndReadFile(string sFileName)
        {
            ArrayList alRecords = new ArrayList();
            foreach (string sLine in System.IO.File.ReadAllLines(sFileName))
            {
                ArrayList alColumns = new ArrayList();
                StringBuilder sbField = new StringBuilder();
                bool bInQuotes = false;
                bool bQuoted = false;
                // One step past the end closes the last field.
                for (int iCtr = 0; iCtr <= sLine.Length; iCtr++)
                {
                    char cChar = iCtr < sLine.Length ? sLine[iCtr] : ' ';
                    if (cChar == '"')
                    {
                        bInQuotes = !bInQuotes;
                        bQuoted = true;
                    }
                    else if (!bInQuotes && (cChar == ',' || cChar == ' ' || cChar == '\t'))
                    {
                        // A run of separators closes one field.
                        if (sbField.Length > 0 || bQuoted)
                        {
                            alColumns.Add(bQuoted ? sbField.ToString() : FieldValue(sbField.ToString()));
                        }
                        sbField.Length = 0;
                        bQuoted = false;
                    }
                    else
                    {
                        sbField.Append(cChar);
                    }
                }

                if (alColumns.Count > 0 && alColumns[0] is int)
                {
                    alRecords.Add(alColumns);
                }
            }
            return alRecords;
        }

        private static object FieldValue(string sField)
        {
            int iValue;
            double dValue;
            if (int.TryParse(sField, NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue))
            {
                return iValue;
            }
            if (double.TryParse(sField, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue))
            {
                return dValue;
            }
            return sField;
        }
    }
}
