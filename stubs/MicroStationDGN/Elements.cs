// Stand-in for MicroStation's COM automation library MicroStationDGN: the elements that the
// program draws, with their attributes, XData and points. MicroStation is a CAD host that is not
// on these machines and is not rebuilt; each element lists itself as one line of text.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MicroStationDGN
{
    public abstract class Element
    {
        internal List<Point3d> m_alPoints = new List<Point3d>();
        private Dictionary<string, XDataObject> m_dictXData = new Dictionary<string, XDataObject>();

        public int LineWeight { get; set; }

        public Level Level { get; set; }

        public int Color { get; set; }

        public LineStyle LineStyle { get; set; }

        /// <summary>
        /// The element's XData under that application name; empty when it has none.
        /// </summary>
        public XDataObject GetXData1(string sApplicationName)
        {
            XDataObject xdo;
            if (!m_dictXData.TryGetValue(sApplicationName, out xdo))
            {
                xdo = new XDataObject();
            }
            return xdo;
        }

        public void SetXData1(string sApplicationName, XDataObject xdo)
        {
            m_dictXData[sApplicationName] = xdo;
        }

        public void Transform(ref Transform3d tfm)
        {
            for (int iCtr = 0; iCtr < m_alPoints.Count; iCtr++)
            {
                m_alPoints[iCtr] = tfm.Apply(m_alPoints[iCtr]);
            }
        }

        internal static string Number(double dValue)
        {
            return dValue.ToString("0.####", CultureInfo.InvariantCulture);
        }

        protected abstract string Kind { get; }

        protected virtual string Details()
        {
            return string.Empty;
        }

        /// <summary>
        /// One line: kind, level, colour, weight, line style, points, what is the kind's own, and
        /// the XData, e.g.
        /// Text level=B-ANNO-TEXT color=4 weight=2 style=none points=1.5,2,0 text="A" font=WORKING height=0.1468 angle=0 xdata=UpliftPlot:WedgesAndCircles,12
        /// </summary>
        internal string ToListing()
        {
            StringBuilder sb = new StringBuilder(Kind);
            sb.AppendFormat(" level={0} color={1} weight={2} style={3} points=",
                Level == null ? "none" : (string.IsNullOrEmpty(Level.Name) ? Level.Number.ToString() : Level.Name),
                Color, LineWeight, LineStyle == null ? "none" : LineStyle.Number.ToString());
            List<string> alPoints = new List<string>();
            foreach (Point3d pt in m_alPoints)
            {
                alPoints.Add(Number(pt.X) + "," + Number(pt.Y) + "," + Number(pt.Z));
            }
            sb.Append(string.Join(" ", alPoints.ToArray()));
            sb.Append(Details());
            foreach (KeyValuePair<string, XDataObject> kvp in m_dictXData)
            {
                if (kvp.Value.Count > 0)
                {
                    sb.AppendFormat(" xdata={0}:{1}", kvp.Key, kvp.Value);
                }
            }
            return sb.ToString();
        }
    }

    public class LineElement : Element
    {
        protected override string Kind
        {
            get { return "Line"; }
        }
    }

    public class EllipseElement : Element
    {
        internal double m_dRadius;

        protected override string Kind
        {
            get { return "Ellipse"; }
        }

        protected override string Details()
        {
            return " radius=" + Number(m_dRadius);
        }
    }

    public class TextStyle
    {
        public double Width { get; set; }

        public double Height { get; set; }

        public MsdTextJustification Justification { get; set; }

        public Font Font { get; set; }
    }

    public class TextElement : Element
    {
        internal string m_sText;
        internal Matrix3d m_matRotation;

        /// <summary>
        /// The same style each time, so that its members can be set in place.
        /// </summary>
        public TextStyle TextStyle { get; private set; } = new TextStyle();

        protected override string Kind
        {
            get { return "Text"; }
        }

        protected override string Details()
        {
            return string.Format(" text=\"{0}\" font={1} height={2} angle={3}", m_sText,
                TextStyle.Font == null ? "none" : TextStyle.Font.Name, Number(TextStyle.Height),
                Number(m_matRotation.AngleDegrees()));
        }
    }

    public class CellElement : Element
    {
        internal string m_sName;
        internal Matrix3d m_matRotation;

        protected override string Kind
        {
            get { return "Cell"; }
        }

        protected override string Details()
        {
            return " name=" + m_sName + " angle=" + Number(m_matRotation.AngleDegrees());
        }
    }

    /// <summary>
    /// The entries of one application's XData, in order.
    /// </summary>
    public class XDataObject
    {
        private List<object> m_alEntries = new List<object>();

        public int Count
        {
            get { return m_alEntries.Count; }
        }

        public void DeleteEntry(int iIndex)
        {
            m_alEntries.RemoveAt(iIndex);
        }

        public void AppendXDatum(MsdXDatumType eType, object oValue)
        {
            m_alEntries.Add(oValue);
        }

        public override string ToString()
        {
            return string.Join(",", m_alEntries.ConvertAll(oEntry => oEntry.ToString()).ToArray());
        }
    }
}
