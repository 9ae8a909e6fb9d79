// Stand-in for MicroStation's COM automation library MicroStationDGN: points, 3 × 3 matrices and
// transforms, with the real arithmetic that the program's geometry calls need. MicroStation is a
// CAD host that is not on these machines and is not rebuilt.
using System;

namespace MicroStationDGN
{
    public struct Point3d
    {
        public double X;
        public double Y;
        public double Z;
    }

    /// <summary>
    /// A 3 × 3 matrix, row by row.
    /// </summary>
    public struct Matrix3d
    {
        internal double[,] m_dCells;

        internal static Matrix3d FromScale(double dScale)
        {
            Matrix3d mat = new Matrix3d();
            mat.m_dCells = new double[3, 3];
            for (int iCtr = 0; iCtr < 3; iCtr++)
            {
                mat.m_dCells[iCtr, iCtr] = dScale;
            }
            return mat;
        }

        internal Matrix3d Times(Matrix3d matRight)
        {
            Matrix3d mat = FromScale(0.0);
            for (int iRow = 0; iRow < 3; iRow++)
            {
                for (int iCol = 0; iCol < 3; iCol++)
                {
                    for (int iCtr = 0; iCtr < 3; iCtr++)
                    {
                        mat.m_dCells[iRow, iCol] += m_dCells[iRow, iCtr] * matRight.m_dCells[iCtr, iCol];
                    }
                }
            }
            return mat;
        }

        internal Point3d Times(Point3d pt)
        {
            Point3d ptResult = new Point3d();
            ptResult.X = m_dCells[0, 0] * pt.X + m_dCells[0, 1] * pt.Y + m_dCells[0, 2] * pt.Z;
            ptResult.Y = m_dCells[1, 0] * pt.X + m_dCells[1, 1] * pt.Y + m_dCells[1, 2] * pt.Z;
            ptResult.Z = m_dCells[2, 0] * pt.X + m_dCells[2, 1] * pt.Y + m_dCells[2, 2] * pt.Z;
            return ptResult;
        }

        /// <summary>
        /// The turn about Z in degrees, as a text's angle is listed.
        /// </summary>
        internal double AngleDegrees()
        {
            return Math.Atan2(m_dCells[1, 0], m_dCells[0, 0]) * 180 / Math.PI;
        }
    }

    /// <summary>
    /// A matrix followed by a translation: a point p becomes Matrix × p + Translation.
    /// </summary>
    public struct Transform3d
    {
        internal Matrix3d m_matMatrix;
        internal Point3d m_ptTranslation;

        internal Point3d Apply(Point3d pt)
        {
            Point3d ptResult = m_matMatrix.Times(pt);
            ptResult.X += m_ptTranslation.X;
            ptResult.Y += m_ptTranslation.Y;
            ptResult.Z += m_ptTranslation.Z;
            return ptResult;
        }
    }
}
