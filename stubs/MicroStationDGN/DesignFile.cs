// Stand-in for MicroStation's COM automation library MicroStationDGN: the design file, its model,
// levels, line styles and fonts, kept in memory. MicroStation is a CAD host that is not on these
// machines and is not rebuilt; SaveAs writes a plain text listing in place of a real .dgn.
using System.Collections.Generic;
using System.IO;

namespace MicroStationDGN
{
    public class DesignFile
    {
        private Application m_App;

        internal DesignFile(Application app)
        {
            m_App = app;
            Levels = new Levels();
            LineStyles = new LineStyles();
            Fonts = new Fonts();
            Model = new ModelReference(this);
        }

        internal ModelReference Model { get; private set; }

        public Levels Levels { get; private set; }

        public LineStyles LineStyles { get; private set; }

        public Fonts Fonts { get; private set; }

        public Level AddNewLevel(string sName)
        {
            return Levels.Add(sName);
        }

        /// <summary>
        /// Writes the model as plain text, one element a line (see Element.ToListing). An existing
        /// file is kept unless bOverwrite is set.
        /// </summary>
        public void SaveAs(string sFileName, bool bOverwrite, MsdDesignFileFormat eFormat)
        {
            if (!bOverwrite && File.Exists(sFileName))
            {
                throw new IOException(string.Format("'{0}' exists", sFileName));
            }
            List<string> alLines = new List<string>();
            foreach (Element elm in Model.m_alElements)
            {
                alLines.Add(elm.ToListing());
            }
            File.WriteAllLines(sFileName, alLines);
        }

        public void Close()
        {
            if (m_App.ActiveDesignFile == this)
            {
                m_App.ActiveDesignFile = null;
            }
        }
    }

    public class ModelReference
    {
        internal List<Element> m_alElements = new List<Element>();

        internal ModelReference(DesignFile dgn)
        {
            DesignFile = dgn;
        }

        public DesignFile DesignFile { get; private set; }

        public Levels Levels
        {
            get { return DesignFile.Levels; }
        }

        /// <summary>
        /// Working units: the program's drawing units are sub-units of 1000 units of resolution.
        /// </summary>
        public double UORsPerSubUnit
        {
            get { return 1000.0; }
        }

        public void AddElement(Element elm)
        {
            m_alElements.Add(elm);
        }
    }

    public class Level
    {
        public string Name { get; internal set; }

        public int Number { get; internal set; }
    }

    /// <summary>
    /// The level table. A new level takes the next number after those already made.
    /// </summary>
    public class Levels
    {
        private List<Level> m_alLevels = new List<Level>();

        /// <summary>
        /// The level of that name, or null when none was made. The program passes null as the
        /// second argument.
        /// </summary>
        public Level Find(string sName, object oUnused)
        {
            return m_alLevels.Find(lvl => lvl.Name == sName);
        }

        public Level FindByNumber(int iNumber)
        {
            return m_alLevels.Find(lvl => lvl.Number == iNumber);
        }

        /// <summary>
        /// The stand-in keeps its levels in memory until the design file is saved, so there is
        /// nothing to write here.
        /// </summary>
        public void Rewrite()
        {
        }

        internal Level Add(string sName)
        {
            Level lvl = new Level();
            lvl.Name = sName;
            lvl.Number = m_alLevels.Count + 1;
            m_alLevels.Add(lvl);
            return lvl;
        }
    }

    public class LineStyle
    {
        public int Number { get; internal set; }
    }

    public class LineStyles
    {
        public LineStyle this[int iIndex]
        {
            get
            {
                LineStyle ls = new LineStyle();
                ls.Number = iIndex;
                return ls;
            }
        }
    }

    public class Font
    {
        public string Name { get; internal set; }
    }

    public class Fonts
    {
        public Font Find(MsdFontType eType, string sName, Font fntDefault)
        {
            Font fnt = new Font();
            fnt.Name = sName;
            return fnt;
        }
    }
}
