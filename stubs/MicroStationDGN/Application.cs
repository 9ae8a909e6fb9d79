// Stand-in for MicroStation's COM automation library MicroStationDGN: the session object that the
// program drives. MicroStation is a CAD host that is not on these machines and is not rebuilt;
// this plain stand-in, worked out from the program's calls, keeps the design file in memory and
// writes it as a text listing (see DesignFile.SaveAs). On Windows the real interop replaces it.
using System;
using System.IO;

namespace MicroStationDGN
{
    public interface _Application
    {
        void Quit();
    }

    /// <summary>
    /// The session: the active design file, the attached cell library, and the factories for
    /// elements, matrices and transforms. It runs inside the program's own process.
    /// </summary>
    public class Application : _Application
    {
        private string m_sCellLibrary = null;

        public bool Visible { get; set; }

        public int ProcessID
        {
            get { return System.Diagnostics.Process.GetCurrentProcess().Id; }
        }

        public DesignFile ActiveDesignFile { get; internal set; }

        public ModelReference ActiveModelReference
        {
            get { return ActiveDesignFile == null ? null : ActiveDesignFile.Model; }
        }

        /// <summary>
        /// Opens an existing file as the active design file, with one empty model. A missing file
        /// throws.
        /// </summary>
        public DesignFile OpenDesignFile(string sFileName, bool bReadOnly, MsdV7Action eV7Action)
        {
            if (!File.Exists(sFileName))
            {
                throw new FileNotFoundException(string.Format("Design file '{0}' not found", sFileName), sFileName);
            }
            ActiveDesignFile = new DesignFile(this);
            return ActiveDesignFile;
        }

        /// <summary>
        /// Closes the open design file.
        /// </summary>
        public void Quit()
        {
            if (ActiveDesignFile != null)
            {
                ActiveDesignFile.Close();
            }
        }

        public void AttachCellLibrary(string sFileName, MsdConversionMode eMode)
        {
            if (!File.Exists(sFileName))
            {
                throw new FileNotFoundException(string.Format("Cell library '{0}' not found", sFileName), sFileName);
            }
            m_sCellLibrary = sFileName;
        }

        public void DetachCellLibrary()
        {
            m_sCellLibrary = null;
        }

        public Matrix3d Matrix3dIdentity()
        {
            return Matrix3d.FromScale(1.0);
        }

        public Matrix3d Matrix3dFromScale(double dScale)
        {
            return Matrix3d.FromScale(dScale);
        }

        /// <summary>
        /// A turn of dRadians about axis 0 (X), 1 (Y) or 2 (Z).
        /// </summary>
        public Matrix3d Matrix3dFromAxisAndRotationAngle(int iAxis, double dRadians)
        {
            Matrix3d mat = Matrix3d.FromScale(1.0);
            int iFirst = (iAxis + 1) % 3;
            int iSecond = (iAxis + 2) % 3;
            mat.m_dCells[iFirst, iFirst] = Math.Cos(dRadians);
            mat.m_dCells[iFirst, iSecond] = -Math.Sin(dRadians);
            mat.m_dCells[iSecond, iFirst] = Math.Sin(dRadians);
            mat.m_dCells[iSecond, iSecond] = Math.Cos(dRadians);
            return mat;
        }

        public Transform3d Transform3dFromMatrix3dPoint3d(ref Matrix3d mat, ref Point3d ptTranslation)
        {
            Transform3d tfm = new Transform3d();
            tfm.m_matMatrix = mat;
            tfm.m_ptTranslation = ptTranslation;
            return tfm;
        }

        /// <summary>
        /// The matrix is applied first, then the transform.
        /// </summary>
        public Transform3d Transform3dFromTransform3dTimesMatrix3d(ref Transform3d tfm, ref Matrix3d mat)
        {
            Transform3d tfmResult = new Transform3d();
            tfmResult.m_matMatrix = tfm.m_matMatrix.Times(mat);
            tfmResult.m_ptTranslation = tfm.m_ptTranslation;
            return tfmResult;
        }

        public LineElement CreateLineElement1(Element elmTemplate, ref Array vPoints)
        {
            LineElement elm = new LineElement();
            foreach (Point3d pt in vPoints)
            {
                elm.m_alPoints.Add(pt);
            }
            return elm;
        }

        public EllipseElement CreateEllipseElement2(Element elmTemplate, ref Point3d ptOrigin, double dPrimaryRadius,
            double dSecondaryRadius, ref Matrix3d matRotation, MsdFillMode eFillMode)
        {
            EllipseElement elm = new EllipseElement();
            elm.m_alPoints.Add(ptOrigin);
            elm.m_dRadius = dPrimaryRadius;
            return elm;
        }

        public TextElement CreateTextElement1(Element elmTemplate, string sText, ref Point3d ptOrigin, ref Matrix3d matRotation)
        {
            TextElement elm = new TextElement();
            elm.m_alPoints.Add(ptOrigin);
            elm.m_sText = sText;
            elm.m_matRotation = matRotation;
            return elm;
        }

        /// <summary>
        /// Places a cell of the attached cell library; with none attached it throws.
        /// </summary>
        public CellElement CreateCellElement2(string sCellName, ref Point3d ptOrigin, ref Point3d ptScale,
            bool bTrueScale, ref Matrix3d matRotation)
        {
            if (m_sCellLibrary == null)
            {
                throw new InvalidOperationException(string.Format("Cell '{0}' not found: no cell library attached", sCellName));
            }
            CellElement elm = new CellElement();
            elm.m_alPoints.Add(ptOrigin);
            elm.m_sName = sCellName;
            elm.m_matRotation = matRotation;
            return elm;
        }
    }

    public class ApplicationClass : Application
    {
    }

    /// <summary>
    /// Hands the program its session.
    /// </summary>
    public class ApplicationObjectConnectorClass
    {
        private ApplicationClass m_App = new ApplicationClass();

        public Application Application
        {
            get { return m_App; }
        }
    }
}
