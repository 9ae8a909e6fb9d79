using System.Collections;
using System.IO;
using Xunit;

namespace ZalroTec.Tests
{
    public class DataFileParserTests
    {
        private static ArrayList Read(string sText)
        {
            string sFile = Path.GetTempFileName();
            File.WriteAllText(sFile, sText);
            ArrayList alRecords = DataFileParser.OpenAndReadFile(sFile);
            File.Delete(sFile);
            return alRecords;
        }

        [Fact]
        public void FieldsAreIntDoubleOrText()
        {
            ArrayList alRecords = Read("5,1 1\t12  -3.5,1e2 WORD \"U.S. ARMY, DISTRICT\" \"7\"\r\n");
            Assert.Equal(new object[] { 5, 1, 1, 12, -3.5, 100.0, "WORD", "U.S. ARMY, DISTRICT", "7" }, ((ArrayList)alRecords[0]).ToArray());
        }

        [Fact]
        public void LinesWithoutRecordCodeAreSkipped()
        {
            Assert.Empty(Read("TITLE OF THE PLOT\n\n1.5 1 1 3.0\n\"0\" 1 1\n"));
            ArrayList alRecords = Read("TITLE\n\n2 1 1 3.0 4.0 3\n");
            Assert.Single(alRecords);
            Assert.Equal(DataFileParser.DrawingOperation.Profiles, (DataFileParser.DrawingOperation)((ArrayList)alRecords[0])[0]);
        }
    }
}
