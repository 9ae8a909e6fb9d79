/*
 * Turns a list of parsed drawing records into MicroStation elements in a temporary copy of a seed
 * design file, then saves the result as a V8 DGN. MakeDrawing resets the shared static state,
 * checks that record 0 is the header and opens the copy. It then walks the remaining records and
 * dispatches on each record's type to routines that draw profiles, borders, scales, notes, tables
 * and symbols. Lines go through WriteLineOrMove, a pen-plotter model that queues points and emits
 * one line element on each Move. Text, circles and cells are created directly, and every element
 * ends in WriteElement, which applies the current LEVEL, WEIGHT and COLOR, scales the element and
 * tags it with the current record. These attributes, the drawing origin and the queued points are
 * shared statics, so callers set LEVEL and WEIGHT before each drawing call, and the last queued
 * line must be flushed before saving.
 */
using MicroStationDGN;
using System;
using System.Collections;
using System.IO;
namespace ZalroTec
{
    /// <summary>
    /// All members are static, so the class holds one drawing's state at a time: MakeDrawing resets
    /// the origin and pen attributes, and every helper reads and changes the same fields.
    /// </summary>
    internal class DrawingRoutines
    {
        #region Private Routines

        /// <summary>
        /// Level names indexed by LEVEL number. For a non-empty entry WriteElement finds or creates
        /// the named level, so LEVEL 13 lands on "B-TABT-GRID" and LEVEL 7 on "C-GRAD-WATR". An
        /// empty entry, or any number of 31 or more, keeps the level found by number.
        /// </summary>
        private static string[] g_sLevels = new string[] { "", "", "B-ANNO-TEXT", "B-ANNO-TEXT", "G-ANNO-TTLB", "B-DETL-GRPH",
            "B-SECT-MCUT", "C-GRAD-WATR", "B-SECT-MCUT", "B-SECT-IDEN", "", "G-ANNO-LEGN", "B-ANNO-KEYN", "B-TABT-GRID",
            "B-TABT-DATA-TEXT", "B-TABT-DATA", "B-TABT-GRID", "B-TABT-GRID", "B-TABT-DATA-TEXT", "B-TABT-DATA",
            "B-TABT-DATA", "B-ANNO-SYMB", "G-ANNO-TEXT", "B-ANNO-SYMB", "", "", "", "", "", "", "" };

        /// <summary>
        /// Drawing origin added to every plotted coordinate. Pen codes -2 and -3 shift it by
        /// relative amounts that accumulate, so two shifts with dX 1.5 leave it at 3.0; MakeDrawing
        /// sets it back to zero.
        /// </summary>
        private static double g_dOriginX = 0.0;
        private static double g_dOriginY = 0.0;
        /// <summary>
        /// Raw coordinates of the last point WriteLineOrMove accepted, taken before the origin is
        /// added; a skipped point leaves both unchanged.
        /// </summary>
        private static double g_dLastX = 0.0;
        private static double g_dLastY = 0.0;
        /// <summary>
        /// Pen attributes that WriteElement reads at the moment an element is written, so each
        /// caller sets LEVEL and WEIGHT just before drawing. A queued line is instead written with
        /// the LEVEL and WEIGHT saved with its last point.
        /// </summary>
        private static int LEVEL = 0;
        private static int WEIGHT = 0;
        /// <summary>
        /// A negative value keeps the color each writer already gave its element, such as 2 for
        /// numbers, 4 for text and 3 or 7 for lines; MakeDrawing starts it at -1.
        /// </summary>
        private static int COLOR = 0;

        /// <summary>
        /// WriteElement divides this base by the model's UORsPerSubUnit to get a uniform scale.
        /// MakeDrawing sets it to 1000, so a model with 1000 gives a factor of 1.0 and one with 100
        /// gives 10.0.
        /// </summary>
        private static double UOR = 0.0;

        private static System.Collections.ArrayList g_alElements = new System.Collections.ArrayList();

        /// <summary>
        /// Pen code, 2 or 25, of the last queued draw point. BuildLineFromList styles the whole
        /// line from this one value, so a line whose points mix both codes takes the style of its
        /// final point.
        /// </summary>
        private static int g_iLastPen = 0;

        // The level, weight and record of the last queued line point, which the line keeps when
        // a later record's Move flushes it.
        private static int g_iLineLevel = 0;
        private static int g_iLineWeight = 0;
        private static int g_iLineRecord = 0;
        /// <summary>
        /// Operation name paired with g_iLineRecord. It becomes the current operation while the
        /// line is written, so the line's XData names the record that queued its last point.
        /// </summary>
        private static string g_sLineOperation = string.Empty;

        /// <summary>
        /// Index 0 is a placeholder and indexes 1 to 26 give single letters. Callers clamp the
        /// index to Length - 1 before reading, so any count past 26 shows "ERR"; for example, 30 is
        /// read as 27.
        /// </summary>
        private static string[] g_sArrayLetters = new string[] { "NotUsed", "A", "B", "C", "D", "E", "F", "G", "H", "I",
            "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z", "ERR" };

        /// <summary>
        /// Record index and operation name that AddXDataToElement writes onto each element.
        /// MakeDrawing sets them for every record, and SoilPropertiesBox and the WedgesAndCircles
        /// case move the index forward as they consume further records.
        /// </summary>
        private static int g_iCurrentRecord = 0;
        private static string g_sCurrentOperation = string.Empty;
        /// <summary>
        /// Assigned by MakeDrawing only after the design file is open. WriteElement dereferences
        /// it, so no drawing routine may run before that point.
        /// </summary>
        private static MicroStationDGN.ModelReference g_ActiveModelRef = null;

        /// <summary>
        /// Pen codes as they appear in the third slot of each record triplet; WriteLineOrMove
        /// ignores every other value.
        /// </summary>
        private enum PenOp : int
        {
            DrawSolid2 = 2,
            DrawDashed25 = 25,
            Move3 = 3,
            SetOriginMinus2 = -2,
            SetOriginMinus3 = -3,
        }

        /// <summary>
        /// Converts a point value
        /// </summary>
        /// <param name="dX">X coordinate</param>
        /// <param name="dY">Y coordinate</param>
        /// <returns>An MS Point3d</returns>
        private static MicroStationDGN.Point3d PointXY(double dX, double dY)
        {
            // Z is fixed at 0, so every element lies in the XY plane.
            MicroStationDGN.Point3d ptXY = new Point3d();
            ptXY.X = dX;
            ptXY.Y = dY;
            ptXY.Z = 0;
            return ptXY;
        }

        /// <summary>
        /// Converts 3 double values into an MS Point3d
        /// </summary>
        /// <param name="dX">X</param>
        /// <param name="dY">Y</param>
        /// <param name="dZ">Z</param>
        /// <returns>An MS Point3d</returns>
        private static MicroStationDGN.Point3d PointXYZ(double dX, double dY, double dZ)
        {
            MicroStationDGN.Point3d ptXYZ = new Point3d();
            ptXYZ.X = dX;
            ptXYZ.Y = dY;
            ptXYZ.Z = dZ;
            return ptXYZ;
        }

        /// <summary>
        /// Converts a point value and adds the drawing origin values.
        /// </summary>
        /// <param name="dx">x value</param>
        /// <param name="dy">y value</param>
        /// <returns>Point with origin applied</returns>
        private static MicroStationDGN.Point3d PointXYPlusOrg(double dx, double dy)
        {
            // Only WriteTextString uses this helper; the other writers add g_dOriginX and
            // g_dOriginY inline, with the same result.
            return PointXY(dx + g_dOriginX, dy + g_dOriginY);
        }  // end PointXYPlusOrg

        /// <summary>
        /// The last accepted point without the origin; LastXYPlusOrg returns the same point shifted
        /// by the current origin.
        /// </summary>
        private static MicroStationDGN.Point3d LastXY()
        {
            return DrawingRoutines.PointXY(DrawingRoutines.g_dLastX, DrawingRoutines.g_dLastY);
        }

        /// <summary>
        /// Offsets the last xy by the current drawing origin.
        /// </summary>
        /// <returns></returns>
        private static MicroStationDGN.Point3d LastXYPlusOrg()
        {
            return DrawingRoutines.PointXY(DrawingRoutines.g_dLastX + DrawingRoutines.g_dOriginX,
                (DrawingRoutines.g_dLastY + DrawingRoutines.g_dOriginY));
        }

        private static MicroStationDGN.Point3d Origin()
        {
            return DrawingRoutines.PointXY(DrawingRoutines.g_dOriginX, DrawingRoutines.g_dOriginY);
        }

        /// <summary>
        /// Creates a rotation matrix around Z.
        /// </summary>
        /// <param name="dRadians"></param>
        /// <returns></returns>
        private static MicroStationDGN.Matrix3d RotationMatrix(double dRadians)
        {
            // Axis 2 is the Z axis
            return Program.MSApp.Matrix3dFromAxisAndRotationAngle(2, dRadians);
        }

        private static MicroStationDGN.Matrix3d IdentityMatrix()
        {
            return Program.MSApp.Matrix3dIdentity();
        }



        /// <summary>
        /// Attaches XData under the application name "UpliftPlot": a string entry with the
        /// operation name, then an Int32 with the record index, so each element can be traced back
        /// to the record that drew it. Nothing is added when the index is negative or the name is
        /// empty. Any failure is printed to the console and leaves the element untagged.
        /// </summary>
        private static void AddXDataToElement(ref MicroStationDGN.Element elm)
        {
            if (g_iCurrentRecord > -1 && !string.IsNullOrEmpty(g_sCurrentOperation))
            {
                try
                {
                    MicroStationDGN.XDataObject xdo = elm.GetXData1("UpliftPlot");
                    // Existing entries are removed one by one from the front, so the element ends
                    // with exactly these two entries even if it already held XData under this
                    // name.
                    while (xdo.Count > 0)
                    {
                        xdo.DeleteEntry(0);
                    }
                    xdo.AppendXDatum(MicroStationDGN.MsdXDatumType.msdXDatumTypeString, g_sCurrentOperation);
                    xdo.AppendXDatum(MicroStationDGN.MsdXDatumType.msdXDatumTypeInt32, g_iCurrentRecord);
                    elm.SetXData1("UpliftPlot", xdo);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                    System.Console.WriteLine(ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Last step for every element: applies WEIGHT, chooses a level, applies COLOR when it is
        /// not negative, scales the element, tags it and adds it to the active model. Exceptions
        /// from the scale and from the add are caught without a message, so an element can end up
        /// unscaled or not added.
        /// </summary>
        private static void WriteElement(MicroStationDGN.Element elm)
        {
            elm.LineWeight = WEIGHT;

            // The level found by number is the fallback; the named level below replaces it only
            // when that level is found or created.
            elm.Level = g_ActiveModelRef.Levels.FindByNumber(LEVEL);

            // Check for named levels
            string strLevel;
            // Numbers past the end of g_sLevels skip the name lookup and keep the numbered level.
            if (LEVEL < g_sLevels.Length)
            {
                strLevel = g_sLevels[LEVEL];
                if (!string.IsNullOrEmpty(strLevel))
                {
                    Level existingLevel = g_ActiveModelRef.Levels.Find(strLevel, null);
                    if (existingLevel == null)
                    {
                        // Add new level.
                        try
                        {
                            // Rewrite stores the new entry in the design file's level table. If
                            // either call throws, the Find that follows still decides, and a null
                            // result there keeps the numbered level.
                            g_ActiveModelRef.DesignFile.AddNewLevel(strLevel);
                            g_ActiveModelRef.DesignFile.Levels.Rewrite();
                        }
                        catch { }
                        existingLevel = g_ActiveModelRef.Levels.Find(strLevel, null);
                    }
                    if (existingLevel != null)
                    {
                        elm.Level = existingLevel;
                    }
                }
            }
             


            // At -1, the value MakeDrawing sets, the color chosen by the writer stays, for example
            // 3 for a solid line.
            if (COLOR > -1)
            {
                elm.Color = COLOR;
            }

            // The scale is taken about the model origin (0,0,0), so each coordinate is multiplied
            // by the factor: a point at (2, 3) with factor 10 moves to (20, 30).
            Point3d ptOriginal = new Point3d();
            ptOriginal.X = 0;
            ptOriginal.Y = 0;
            ptOriginal.Z = 0;

            //UM to sub units
            double UORsPerSubUnit = UOR / g_ActiveModelRef.UORsPerSubUnit;
            // UORsPerSubUnit above is a plain ratio: 1000 / 1000 = 1.0 leaves sizes as drawn, and
            // 1000 / 100 = 10.0 makes them ten times larger.
            Matrix3d matUnit = Program.MSApp.Matrix3dIdentity();
            Matrix3d matScale = Program.MSApp.Matrix3dFromScale(UORsPerSubUnit);

            Transform3d trans = Program.MSApp.Transform3dFromMatrix3dPoint3d(ref matUnit, ref ptOriginal);
            // The combined transform scales about the model origin. The points already hold the
            // current drawing origin, so it adds no shift.
            Transform3d tfm = Program.MSApp.Transform3dFromTransform3dTimesMatrix3d(ref trans, ref matScale);
            // If the transform throws, the element is still tagged and added at its unscaled size.
            try
            {
                elm.Transform(ref tfm);
            }
            catch (Exception)
            {
                
            }

            // Tagging happens after the transform and before the add, so the tag is on the element
            // when it is added to the model.
            AddXDataToElement(ref elm);

            try
            {
                g_ActiveModelRef.AddElement(elm);
            }
            catch (Exception)
            {
                
            } 
        }


        /// <summary>
        /// MOVE
        /// </summary>
        /// <param name="dX"></param>
        /// <param name="dY"></param>
        private static void Move(double dX, double dY)
        {
            // Pen 3 flushes any queued line and starts a new one at this point.
            WriteLineOrMove(dX, dY, (int)PenOp.Move3);
        }

        /// <summary>
        /// The third argument is ignored; every call queues a Move whatever value is passed.
        /// </summary>
        private static void Move(double dX, double dY, int iIgnore)
        {
            WriteLineOrMove(dX, dY, (int)PenOp.Move3);
        }


        /// <summary>
        /// LINE
        /// </summary>
        /// <param name="dX"></param>
        /// <param name="dY"></param>
        private static void WriteSolidLine(double dX, double dY)
        {
            WriteLineOrMove(dX, dY, (int)PenOp.DrawSolid2);
        }

        /// <summary>
        /// The third argument is ignored, so a call such as DataBox's WriteSolidLine(..., 3) still
        /// draws a solid segment rather than moving.
        /// </summary>
        private static void WriteSolidLine(double dX, double dY, int iIgnore)
        {
            WriteLineOrMove(dX, dY, (int)PenOp.DrawSolid2);
        }

        /// <summary>
        /// Queues a point with pen 25; BuildLineFromList writes the line that ends with it dashed,
        /// on LEVEL 7.
        /// </summary>
        private static void WriteDashedLine(double dX, double dY)
        {
            WriteLineOrMove(dX, dY, (int)PenOp.DrawDashed25);
        }

        /// <summary>
        /// Points of the line being built, already shifted by the origin; the first is the point of
        /// the Move that started it.
        /// </summary>
        private static System.Collections.Generic.List<MicroStationDGN.Point3d> g_linePtArray = new System.Collections.Generic.List<Point3d>();

        /// <summary>
        /// Writes the queued points as one line element when there are at least two; a lone Move
        /// point produces nothing and stays in the list. The current LEVEL, WEIGHT, record and
        /// operation are swapped for the values saved with the line's last point, then restored
        /// afterwards.
        /// </summary>
        private static void BuildLineFromList()
        {
            // For example, a Move followed by two draws gives three points and one line element
            // with two segments.
            if (g_linePtArray.Count > 1)
            {
                int iLevel = LEVEL;
                int iWeight = WEIGHT;
                int iRecord = g_iCurrentRecord;
                string sOperation = g_sCurrentOperation;
                LEVEL = g_iLineLevel;
                WEIGHT = g_iLineWeight;
                g_iCurrentRecord = g_iLineRecord;
                g_sCurrentOperation = g_sLineOperation;
                // Create a MicroStation Line Element containing  our accumulated points.
                //Add element to model in active model reference
                Array vPtArray = g_linePtArray.ToArray();
                LineElement lineElm = Program.MSApp.CreateLineElement1(null, ref vPtArray);
                g_linePtArray.Clear();
                // Dashed lines are forced to LEVEL 7, color 7 and line style index 3; all others
                // get color 3 and style index 1. LEVEL 7 is set after the swap above, so the
                // restore below still brings back the caller's level.
                if (g_iLastPen == (int)PenOp.DrawDashed25)
                {
                    // Cue Lines
                    DrawingRoutines.LEVEL = 7;
                    lineElm.Color = 7;
                    lineElm.LineStyle = Program.MSApp.ActiveDesignFile.LineStyles[3];
                }
                else
                {
                    // Solid Lines
                    lineElm.Color = 3;
                    lineElm.LineStyle = Program.MSApp.ActiveDesignFile.LineStyles[1];
                }
                DrawingRoutines.WriteElement((Element)lineElm);
                // Restoring here means that text or circles the caller writes next use the
                // caller's own LEVEL, WEIGHT and record, not the line's.
                LEVEL = iLevel;
                WEIGHT = iWeight;
                g_iCurrentRecord = iRecord;
                g_sCurrentOperation = sOperation;
            }
        }

        /// <summary>
        /// Pen codes follow PenOp. Move (3) flushes the queued points as one line element and
        /// starts a new one. Draw (2 or 25) only queues a point. -2 and -3 shift the drawing
        /// origin. Any other code is ignored. Nothing drawn reaches the model until the next Move,
        /// but the line keeps the LEVEL, WEIGHT and record of its last queued point; COLOR is read
        /// when that Move happens.
        /// </summary>
        private static void WriteLineOrMove(double dX, double dY, int iPen)
        {
            try
            {
                // Any X or Y above 9998 marks a point to skip. The call returns before the switch,
                // so the queue, the origin and the last point all stay unchanged; only large
                // positive values count, and negative coordinates pass.
                if (dX > 9998 || dY > 9998)
                {
                    return;
                }
                switch (iPen)
                {
                    case (int)PenOp.Move3:
                        {
                            // BuildLineFromList clears the list only when it wrote a line, so this
                            // Clear also drops a lone point left by an earlier Move that had no
                            // draws after it.
                            BuildLineFromList();
                            g_linePtArray.Clear();
                            Point3d pt = PointXY(dX + g_dOriginX, dY + g_dOriginY);
                            g_linePtArray.Add(pt);
                            break;
                        }
                    case (int)PenOp.SetOriginMinus2:
                    case (int)PenOp.SetOriginMinus3:
                        {
                            // Origin shifts are relative and queue nothing, but they still update
                            // the last point below.
                            g_dOriginX += dX;
                            g_dOriginY += dY;
                            break;
                        }
                    case (int)PenOp.DrawSolid2:
                    case (int)PenOp.DrawDashed25:
                        {
                            // Each draw saves its level, weight and record, and only the last
                            // saved set is used when the line is written, so changing LEVEL
                            // between the draws of one line has no effect on that line.
                            Point3d pt = PointXY(dX + g_dOriginX, dY + g_dOriginY);
                            g_iLastPen = iPen;
                            g_iLineLevel = LEVEL;
                            g_iLineWeight = WEIGHT;
                            g_iLineRecord = g_iCurrentRecord;
                            g_sLineOperation = g_sCurrentOperation;
                            g_linePtArray.Add(pt);
                            break;
                        }
                    default:
                        // Unknown pen codes return here, so the last point stays unchanged.
                        return;
                }
                // Stored without the origin, as passed in.
                DrawingRoutines.g_dLastX = dX;
                DrawingRoutines.g_dLastY = dY;
            }
            catch (Exception ex)
            {
                // Any exception, including one from the line flush, is printed and the call ends;
                // a failure during a Move skips queuing that Move's point.
                System.Console.WriteLine(ex.Message);
                System.Console.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Places the library cell "C2" at the origin-shifted point, scaled by dHeight in X and Y
        /// with Z at 1. dRotation is given in degrees and turned into radians for a rotation about
        /// Z. If creating or writing the cell throws, nothing is drawn and no message is given.
        /// </summary>
        private static void WriteArrowheadCell(double dX, double dY, double dHeight, double dRotation)
        {
            Point3d ptOrg = PointXY(dX + g_dOriginX, dY + g_dOriginY);


            Matrix3d matRot = RotationMatrix(dRotation * Math.PI / 180);
            Point3d ptScale = PointXYZ(dHeight, dHeight, 1);
            MicroStationDGN.CellElement olecell;
            try
            {
                olecell = Program.MSApp.CreateCellElement2("C2", ref ptOrg, ref ptScale, false, ref matRot);
                WriteElement((Element)olecell);
            }
            catch  { }
        }
        /// <summary>
        /// Draws a circle of radius dRadius whose centre lies one radius below the given point, so
        /// the point marks its top. WedgeData passes rYYT + 0.09 with radius 0.128, which puts the
        /// centre at rYYT - 0.038, the height where the letter inside is written. Color 3 and style
        /// index 1 match solid lines.
        /// </summary>
        private static void WriteCircle(double dX, double dY, double dRadius)
        {
            Point3d pt3 = PointXY((dX + g_dOriginX), ((dY + g_dOriginY) - dRadius));

            Matrix3d identMat = IdentityMatrix();
            EllipseElement olEll = Program.MSApp.CreateEllipseElement2(null, ref pt3, dRadius, dRadius, ref identMat,
                MicroStationDGN.MsdFillMode.msdFillModeNotFilled);
            olEll.Color = 3;
            olEll.LineStyle = Program.MSApp.ActiveDesignFile.LineStyles[1];
            WriteElement((Element)olEll);
        }

        /// <summary>
        /// Formats with F0 when iNumDecimalPlaces is -1, otherwise with that many decimals. The
        /// text is padded on the left to eight characters and right-justified at the point, so the
        /// numbers in a column end at the same X. For example, 62.5 with one decimal becomes "
        /// 62.5", and F0 shows 32.7 as 33 because it rounds.
        /// </summary>
        private static void WriteRightJustifiedNumber(double dXX, double dYY, double dTextH,
            double dValue, double dRotation, int iNumDecimalPlaces)
        {

            try
            {
                string strFormat = string.Empty;
                if (iNumDecimalPlaces == -1)
                {
                    strFormat = "F0";
                }
                else
                {
                    strFormat = string.Format("F{0}", iNumDecimalPlaces);
                }
                string strText = dValue.ToString(strFormat);
                // PadLeft adds leading spaces only to strings shorter than eight characters;
                // longer strings stay whole.
                strText = strText.PadLeft(8);
                Point3d pt = PointXY(dXX + g_dOriginX, dYY + g_dOriginY);


                Matrix3d matRot = RotationMatrix(dRotation * Math.PI / 180);

                MicroStationDGN.TextElement olete = Program.MSApp.CreateTextElement1(null, strText, ref pt, ref matRot);
                // Width and height both become (dTextH + 0.01) * 1.0638, so 0.14 gives 0.15957 and
                // 0.128 gives 0.1468.
                olete.TextStyle.Width = olete.TextStyle.Height = ((dTextH + 0.01) * 1.0638);
                olete.TextStyle.Justification = MsdTextJustification.msdTextJustificationRightCenter;
                olete.Color = 2;

                MicroStationDGN.Font pFont = null;
                // Looks up the MicroStation font named "WORKING"; WriteNumber and the non-Greek
                // branch of WriteTextString use the same lookup.
                olete.TextStyle.Font = Program.MSApp.ActiveDesignFile.Fonts.Find(
                    MicroStationDGN.MsdFontType.msdFontTypeMicroStation, "WORKING", pFont);

                WriteElement((Element)olete);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                System.Console.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Passing -1 selects the F0 format, so the value prints without decimals.
        /// </summary>
        private static void WriteInteger(double dXX, double dYY, double dTextH, int iValue, double dRotation)
        {
            WriteNumber(dXX, dYY, dTextH, iValue, dRotation, -1);
        }
        /// <summary>
        /// Uses the same formatting and sizing as WriteRightJustifiedNumber, but without padding
        /// and left-justified, so the text starts at the point and runs to the right of a mark.
        /// </summary>
        private static void WriteNumber(double dXX, double dYY, double dTextH, double dValue,
            double dRotation, int iNumDecimalPlaces)
        {

            try
            {
                string strFormat = string.Empty;
                if (iNumDecimalPlaces == -1)
                {
                    strFormat = "F0";
                }
                else
                {
                    strFormat = string.Format("F{0}", iNumDecimalPlaces);
                }
                string strText = dValue.ToString(strFormat);

                // Adds a leading 0 when a fraction between 0 and 1 was formatted starting with
                // ".", so 0.5 reads "0.5".
                if (dValue < 1 && dValue > 0)
                {
                    if (strText.StartsWith("."))
                        strText = "0" + strText;
                }
                Point3d pt = PointXY(dXX + g_dOriginX, dYY + g_dOriginY);


                Matrix3d matRot = RotationMatrix(dRotation * Math.PI / 180);

                MicroStationDGN.TextElement olete = Program.MSApp.CreateTextElement1(null, strText, ref pt, ref matRot);
                olete.TextStyle.Width = olete.TextStyle.Height = ((dTextH + 0.01) * 1.0638);
                olete.TextStyle.Justification = MsdTextJustification.msdTextJustificationLeftCenter;
                olete.Color = 2;

                MicroStationDGN.Font pFont = null;
                olete.TextStyle.Font = Program.MSApp.ActiveDesignFile.Fonts.Find(
                    MicroStationDGN.MsdFontType.msdFontTypeMicroStation, "WORKING", pFont);
                WriteElement((Element)olete);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                System.Console.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Creates a text element at the origin-shifted point with rotation in degrees, color 4 and
        /// left-centre justification. Greek text first tries the font "GREEK" and, only if that
        /// lookup throws, tries "font026"; if both throw, the element keeps its default font. All
        /// other text uses "WORKING".
        /// </summary>
        private static void WriteTextString(double dXX, double dYY, double dTextH, string sValue,
            double dRotation, bool bIsGreek)
        {
            try
            {
                Point3d pt = PointXYPlusOrg(dXX, dYY);
                Matrix3d matRot = RotationMatrix(dRotation * Math.PI / 180);

                MicroStationDGN.TextElement olete = Program.MSApp.CreateTextElement1(null, sValue, ref pt, ref matRot);
                if (bIsGreek)
                {
                    MicroStationDGN.Font pFont = null;
                    try
                    {
                        olete.TextStyle.Font = Program.MSApp.ActiveDesignFile.Fonts.Find(
                            MicroStationDGN.MsdFontType.msdFontTypeMicroStation, "GREEK", pFont);
                    }
                    catch
                    {
                        try
                        {
                            olete.TextStyle.Font = Program.MSApp.ActiveDesignFile.Fonts.Find(
                                MicroStationDGN.MsdFontType.msdFontTypeMicroStation, "font026", pFont);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                else
                {
                    MicroStationDGN.Font pFont = null;
                    olete.TextStyle.Font = Program.MSApp.ActiveDesignFile.Fonts.Find(
                        MicroStationDGN.MsdFontType.msdFontTypeMicroStation, "WORKING", pFont);
                }
                // The size is set after the font, with the same formula as the number writers:
                // 0.12 gives 0.13829.
                olete.TextStyle.Width = olete.TextStyle.Height = ((dTextH + 0.01) * 1.0638);
                olete.TextStyle.Justification = MsdTextJustification.msdTextJustificationLeftCenter;
                olete.Color = 4;
                WriteElement((Element)olete);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                System.Console.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Plain alias for WriteTextString.
        /// </summary>
        private static void WriteText(double dXX, double dYY, double dTextH, string sValue,
            double dRotation, bool bIsGreek)
        {
            WriteTextString(dXX, dYY, dTextH, sValue, dRotation, bIsGreek);
        }

        /// <summary>
        /// The int argument is ignored and the text is never Greek. In DataBox the value passed
        /// equals the text's character count, for example 16 for "RESISTING FORCES".
        /// </summary>
        private static void WriteText(double dXX, double dYY, double dTextH, string sValue,
            double dRotation, int iIgnore)
        {
            WriteTextString(dXX, dYY, dTextH, sValue, dRotation, false);
        }
        /// <summary>
        /// Writes sValue in the Greek font; WriteGamma and WritePhi pass single characters through
        /// here.
        /// </summary>
        private static void GreekLetter(double dXX, double dYY, double dTextH, string sValue,
            double dRotation)
        {
            WriteTextString(dXX, dYY, dTextH, sValue, dRotation, true);
        }


        /// <summary>
        /// Draws an arrowhead cell at each end of the segment from triplet 0 to triplet 1 whose pen
        /// is positive, with dX[2] as the cell size. The angle is taken from the other end toward
        /// this end, so it points outward, and the cell sits half a size back along the segment.
        /// Example: for ends (0,0) and (2,0) with size 0.2, end 0 gets angle pi, offset +0.1 and
        /// rotation 90 degrees, so its cell goes at (0.1, 0); end 1 gets angle 0, offset -0.1 and
        /// rotation -90 degrees, at (1.9, 0).
        /// </summary>
        private static void ArrowHeads(double[] dX, double[] dY, int[] iPen)
        {
            // One slot per end: the outward angle, its reverse, the cell rotation in degrees and
            // the X and Y offsets.
            double[] rAngle = new double[2];
            double[] rAngle2 = new double[2];
            double[] rAngle3 = new double[2];
            double[] dOffsetX = new double[2];
            double[] dOffsetY = new double[2];

            for (var iCtr = 0; iCtr <= 1; iCtr++)
            {
                //Solve for trig functions 
                var iStart = iCtr;
                int iEnd;
                // Picks the other end of the segment, so each end is measured from its partner.
                if (iCtr == 0)
                    iEnd = 1;
                else
                    iEnd = 0;

                // When both ends share an X, the angle is π/2 at the higher end and -π/2 at the
                // lower one.
                if (dX[iStart] == dX[iEnd])
                    rAngle[iCtr] = dY[iStart] >= dY[iEnd] ? Math.PI / 2 : -Math.PI / 2;
                else
                    rAngle[iCtr] = Math.Atan2(dY[iStart] - dY[iEnd], dX[iStart] - dX[iEnd]);

                // Adding pi reverses the direction, so it points from this end back along the
                // segment.
                rAngle2[iCtr] = rAngle[iCtr] + Math.PI;
                // Converted to degrees and turned 90° because the cell is defined pointing along
                // Y. WriteArrowheadCell turns the degrees back into radians for RotationMatrix.
                rAngle3[iCtr] = (rAngle[iCtr] - Math.PI / 2) * 180 / Math.PI;
                // Moving half the cell size along the reversed direction pulls the insertion point
                // inside the segment.
                dOffsetY[iCtr] = 0.5 * dX[2] * Math.Sin(rAngle2[iCtr]);
                dOffsetX[iCtr] = 0.5 * dX[2] * Math.Cos(rAngle2[iCtr]);

                // A pen of zero or less at an end draws no arrowhead there.
                if (iPen[iCtr] > 0)
                    WriteArrowheadCell(dX[iStart]  + dOffsetX[iCtr],  dY[iStart]  + dOffsetY[iCtr],
                        dX[2], rAngle3[iCtr]);
            }
        }

        /// <summary>
        /// Draws a soil properties table whose header top is at (dX, dY). It has a one-unit-high
        /// header, one 0.35-high row for each of iListNo entries read from type 98 records starting
        /// at iIndex, a vertical grid, and a hexagon tag for each distinct number in the type 87
        /// records that follow. The table is 9 units wide for up to two borings, plus 3 per extra
        /// boring. Everything sits in one try with an empty catch, so a record whose columns have
        /// the wrong type ends the table where it stands.
        /// </summary>
        private static void SoilClassification(double dX, double dY, int iListNo, int iNumBorings, 
            ArrayList alRecords, int iIndex)
        {

            try {

                // The header band spans dYA to dYA + 1; rows are drawn below dYA.
                double dXA = dX;
                double dYA = dY - 1;


                // Grid lines use LEVEL 13 (B-TABT-GRID) at weight 2, and header text uses LEVEL 14
                // at weight 3. The pair is set again before each call because the line and text
                // writers share them.
                DrawingRoutines.LEVEL = 13;
                DrawingRoutines.WEIGHT = 2;

                // Outer header rectangle; for 4 borings it is 9 + 2 * 3 = 15 units wide.
                WriteLineOrMove(dXA,   dYA, (int)PenOp.Move3);
                WriteLineOrMove(dXA,   dYA + 1.0, (int)PenOp.DrawSolid2);

                if (iNumBorings > 2)
                {
                    WriteLineOrMove(dXA + 9.0 + (iNumBorings - 2) *3,   dYA + 1.0, (int)PenOp.DrawSolid2);
                    WriteLineOrMove(dXA + 9.0 + (iNumBorings - 2) * 3,  dYA, (int)PenOp.DrawSolid2);
                }
                else
                {
                    WriteLineOrMove(dXA + 9.0, dYA + 1.0, (int)PenOp.DrawSolid2);
                    WriteLineOrMove(dXA + 9.0, dYA, (int)PenOp.DrawSolid2);
                }
                WriteLineOrMove(dXA, dYA, (int)PenOp.DrawSolid2);

                // COLOR -1 keeps each writer's own color for the text below.
                DrawingRoutines.LEVEL = 14;
                DrawingRoutines.WEIGHT = 3;
                DrawingRoutines.COLOR = -1;
                string strT = "STRATUM  ";
                WriteTextString(dXA + 0.11, dYA + 0.7, 0.102, strT, 0, false);
                strT = "NO.";
                WriteTextString(dXA + 0.36, dYA + 0.3, 0.102, strT, 0, false);

                DrawingRoutines.LEVEL = 13;
                DrawingRoutines.WEIGHT = 2;
                // Column dividers at 1 and 2 split off the stratum number and soil type columns.
                WriteLineOrMove(dXA + 1.0, dYA, (int)PenOp.Move3);
                WriteLineOrMove(dXA + 1.0, dYA + 1.0, (int)PenOp.DrawSolid2);

                DrawingRoutines.COLOR = -1;
                DrawingRoutines.WEIGHT = 3;

                DrawingRoutines.LEVEL = 14;
                WriteTextString(dXA + 1.34, dYA + 0.7, 0.102, "SOIL  ", 0, false);
                WriteTextString(dXA + 1.3, dYA + 0.3, 0.102, "TYPE  ", 0, false);
                DrawingRoutines.WEIGHT = 2;
                DrawingRoutines.LEVEL = 13;
                WriteLineOrMove(dXA + 2.0, dYA, (int)PenOp.Move3);
                WriteLineOrMove(dXA + 2.0, dYA + 1.0, (int)PenOp.DrawSolid2);

                DrawingRoutines.WEIGHT = 3;
                DrawingRoutines.LEVEL = 14;
                double rX;
                if (iNumBorings > 2)
                {
                    // (iNumBorings) / 2 is integer division, which truncates: 3 borings give 1 and
                    // 5 give 2. Only those odd counts get the extra 0.6, so 3 borings put "TOTAL"
                    // at 2 + 1 - 0.495 + 0.6 = 3.105, while 4 borings put it at 3.505.
                    rX = 2.0 + (iNumBorings) / 2 - 0.495 ; 
                    if (iNumBorings == 3 || iNumBorings == 5)
                        rX = rX + 0.6;
                    strT = "TOTAL";
                    WriteTextString(dXA + rX + 0.11, dYA + 0.8, 0.102, strT, 0, false);

                    rX = 2.0 + (iNumBorings ) / 2 - 0.99;
                    if (iNumBorings == 3 || iNumBorings == 5)
                        rX = rX + 0.7;
                    strT = "UNIT WEIGHT P.C.F.";
                    WriteTextString(dXA + rX - 0.09, dYA + 0.48, 0.102, strT, 0, false);
                }
                else
                {
                    // With one or two borings the titles use fixed positions inside the two-unit
                    // unit weight group.
                    WriteTextString(dXA + 2.55 + (0.142), dYA + 0.8, 0.102, "TOTAL", 0, false);
                    WriteTextString(dXA + 2.19 - 0.09, dYA + 0.48, 0.102, "UNIT WEIGHT P.C.F.", 0, false);
                }

                // With one boring the unit weight group is a single column from 2 to 4, so the
                // next divider goes at 4.
                int iStart = 4;

                double rX2;
                if (iNumBorings == 1)
                {
                    DrawingRoutines.WEIGHT = 3;
                    DrawingRoutines.LEVEL = 14;
                    strT = "VERT. 1";
                    rX2 = 2.6185;

                    WriteTextString(dXA + rX2, dYA + 0.16, 0.102, strT, 0, false);

                    DrawingRoutines.WEIGHT = 2;
                    DrawingRoutines.LEVEL = 13;
                }
                else
                {
                    // With several borings iStart begins at 2 and is increased before each
                    // divider. The sub-columns get dividers at 3 up to 2 + iNumBorings, each 0.35
                    // high in the lower band, so 3 borings give dividers at 3, 4 and 5.
                    iStart = 2;
                    for (int iCtr = 0; iCtr < iNumBorings; iCtr++)
                    {
                        DrawingRoutines.WEIGHT = 2;
                        DrawingRoutines.LEVEL = 13;

                        iStart++;
                        WriteLineOrMove(dXA + iStart, dYA + 0.35, (int)PenOp.Move3);
                        WriteLineOrMove(dXA + iStart, dYA, (int)PenOp.DrawSolid2);


                        DrawingRoutines.WEIGHT = 3;
                        DrawingRoutines.LEVEL = 14;

                        // "VERT." ends just left of the divider at iStart, with the boring number
                        // after it; the first number sits 0.033 further right than the others.
                        rX2 = iStart - 0.42 - 0.385;
                        WriteTextString(dXA + rX2, dYA + 0.16, 0.102, "VERT.", 0, false);
                        rX2 = iStart - 0.42 + 0.187;

                        if (iCtr == 0)
                        { rX2 = iStart - 0.42 + 0.22; }
                        WriteNumber(dXA + rX2, dYA + 0.16, 0.102, iCtr + 1, 0, -1);

                    }
                }

                // Full-height divider that closes the unit weight group; it lies over the last
                // sub-column divider.
                DrawingRoutines.WEIGHT = 2;
                DrawingRoutines.LEVEL = 13;
                WriteLineOrMove(dXA + iStart, dYA, (int)PenOp.Move3);
                WriteLineOrMove(dXA + iStart, dYA + 1.0, (int)PenOp.DrawSolid2);

                DrawingRoutines.WEIGHT = 3;
                DrawingRoutines.LEVEL = 14;

                // Uses the same truncated half-count centring as above, here for the cohesion
                // titles.
                if (iNumBorings > 2)
                {
                    rX2 = iStart + iNumBorings - 1.43;
                    if (iNumBorings == 3 || iNumBorings == 5)
                        rX2 = rX2 + 0.2;
                    WriteTextString(dXA + rX2 - 0.2, dYA + 0.79, 0.102, "C - UNIT COHESION - P.S.F.", 0, false);

                    rX2 = iStart + iNumBorings / 2 - 0.935;
                    if (iNumBorings == 3 || iNumBorings == 5) rX2 = rX2 + 0.5;
                    WriteTextString(dXA + rX2, dYA + 0.48, 0.096, "CENTER OF STRATUM", 0, false);

                }
                else
                {
                    WriteTextString(dXA + 4.86 - 0.2, dYA + 0.79, 0.102, "C - UNIT COHESION - P.S.F.", 0, false);
                    WriteTextString(dXA + 4.06, dYA + 0.48, 0.096, "CENTER OF STRATUM", 0, false);
                }

                // The centre-of-stratum cohesion group repeats the sub-column pattern; with one
                // boring it is a single two-unit column and iStart jumps by 2.
                double rX3;
                if (iNumBorings == 1)
                {
                    DrawingRoutines.WEIGHT = 3;
                    DrawingRoutines.LEVEL = 14;
                    rX3 = iStart + 1 - 0.3815;
                    WriteTextString(dXA + rX3, dYA + 0.16, 0.102, "VERT. 1", 0, false);

                    DrawingRoutines.WEIGHT = 2;
                    DrawingRoutines.LEVEL = 13;
                    iStart = iStart + 2;
                }
                else
                {
                    for (int iCtr = 0; iCtr < iNumBorings; iCtr++)
                    {

                        DrawingRoutines.WEIGHT = 2;
                        DrawingRoutines.LEVEL = 13;

                        iStart++;
                        WriteLineOrMove(dXA + iStart, dYA + 0.35, (int)PenOp.Move3);
                        WriteLineOrMove(dXA + iStart, dYA, (int)PenOp.DrawSolid2);


                        DrawingRoutines.WEIGHT = 2;
                        DrawingRoutines.LEVEL = 14;

                        rX3 = iStart - 0.42 - 0.385;
                        WriteTextString(dXA + rX3, dYA + 0.16, 0.102, "VERT.", 0, false);

                        rX3 = iStart - 0.42 + 0.187;

                        if (iCtr == 0)
                        { rX3 = iStart - 0.42 + 0.22; }
                        WriteNumber(dXA + rX3, dYA + 0.16, 0.102, iCtr + 1, 0, -1);
                    }
                }
                // A divider from the bottom up to 0.65 separates the centre group from the bottom
                // group, while the cohesion title above 0.65 spans both groups.
                DrawingRoutines.WEIGHT = 2;
                DrawingRoutines.LEVEL = 13;
                WriteLineOrMove(dXA + iStart, dYA + 0.65, (int)PenOp.Move3);
                WriteLineOrMove(dXA + iStart, dYA, (int)PenOp.DrawSolid2);
                // Bottom-of-stratum cohesion, again one sub-column per boring.
                if (iNumBorings > 2)
                {
                    rX3 = iStart + iNumBorings / 2 - 0.935;
                    if (iNumBorings == 3 || iNumBorings == 5)
                        rX3 = rX3 + 0.5;
                    WriteTextString(dXA + rX3, dYA + 0.48, 0.096, "BOTTOM OF STRATUM", 0, false);
                }
                else
                {
                    WriteTextString(dXA + 6.03, dYA + 0.48, 0.096, "BOTTOM OF STRATUM", 0, false);
                }
                DrawingRoutines.WEIGHT = 2;
                DrawingRoutines.LEVEL = 13;
                double rX4;
                if (iNumBorings == 1)
                {

                    DrawingRoutines.WEIGHT = 3;
                    DrawingRoutines.LEVEL = 14;
                    rX4 = iStart + 1 - 0.3815;
                    WriteTextString(dXA + rX4, dYA + 0.16, 0.102, "VERT. 1", 0, false);


                    DrawingRoutines.WEIGHT = 2;
                    DrawingRoutines.LEVEL = 13;

                    iStart = iStart + 2;
                }
                else
                {
                    for (int iCtr = 0; iCtr < iNumBorings; iCtr++)
                    {

                        DrawingRoutines.WEIGHT = 2;
                        DrawingRoutines.LEVEL = 13;


                        iStart++;
                        WriteLineOrMove(dXA + iStart, dYA + 0.35, (int)PenOp.Move3);
                        WriteLineOrMove(dXA + iStart, dYA, (int)PenOp.DrawSolid2);


                        DrawingRoutines.WEIGHT = 2;
                        DrawingRoutines.LEVEL = 14;

                        rX4 = iStart - 0.42 - (0.385 - 0.033);
                        WriteTextString(dXA + rX4 - 0.02, dYA + 0.16, 0.102, "VERT.", 0, false);
                        rX4 = iStart - 0.42 + 0.187;

                        if (iCtr == 0)
                        { rX4 = iStart - 0.42 + 0.22; }
                        WriteNumber(dXA + rX4, dYA + 0.16, 0.102,iCtr + 1, 0, -1);
                    }
                }
                // Horizontal line at 0.35 from the right end of the cohesion groups back to 2,
                // forming the top of the sub-column band.
                DrawingRoutines.WEIGHT = 2;
                DrawingRoutines.LEVEL = 13;
                WriteLineOrMove(dXA + iStart, dYA + 0.35, (int)PenOp.Move3);
                WriteLineOrMove(dXA + 2, dYA + 0.35, (int)PenOp.DrawSolid2);


                // Horizontal line at 0.65 under the cohesion title. It starts where the unit
                // weight group ends: at 4 for one boring, otherwise at 2 + iNumBorings.
                if (iNumBorings == 1)
                {
                    WriteLineOrMove(dXA + 4, dYA + 0.65, (int)PenOp.Move3);
                    WriteLineOrMove(dXA + iStart, dYA + 0.65, (int)PenOp.DrawSolid2);
                }
                else
                {
                    WriteLineOrMove(dXA + 2 + iNumBorings, dYA + 0.65, (int)PenOp.Move3);
                    WriteLineOrMove(dXA + iStart, dYA + 0.65, (int)PenOp.DrawSolid2);
                }

                // The friction angle title fills the last one-unit column after iStart, which ends
                // at the table's right edge. For 2 borings iStart passes 4, 6 and 8, and 8 + 1 =
                // 9.
                DrawingRoutines.WEIGHT = 3;
                DrawingRoutines.LEVEL = 14;
                WriteTextString(dXA + iStart + 0.58 - 0.44, dYA + 0.8, 0.102, "FRICTION", 0, false);
                WriteTextString(dXA + iStart + 0.52 - (0.275), dYA + 0.48, 0.102, "ANGLE", 0, false);
                WriteTextString(dXA + iStart + 0.53 - 0.385, dYA + 0.16, 0.102, "DEGREES", 0, false);


                DrawingRoutines.WEIGHT = 2;
                DrawingRoutines.LEVEL = 13;
                 // Divider at iStart, the left edge of the friction column.
                 WriteLineOrMove(dXA + iStart, dYA + 1.0, (int)PenOp.Move3);
                WriteLineOrMove(dXA + iStart, dYA, (int)PenOp.DrawSolid2);


                // rY starts 0.1 above dYA and drops 0.35 before each row, so the first row's text
                // sits at dYA - 0.25 and its bottom line at dYA - 0.35.
                double rY = dYA + 0.1;
                double rMaxLen;
                if (iNumBorings > 2)
                    rMaxLen = 9.0 + (iNumBorings - 2) * 3;
                else
                    rMaxLen = 9.0;
                // Number of consecutive records that make one row. Each record carries seven
                // values and a row needs 7 + 3 * (iNumBorings - 2), so 3 or 4 borings use two
                // records and 5 or more use three.
                int iTableNumberType = 1;
                if (iNumBorings > 2)
                    iTableNumberType = 2;
                if (iNumBorings > 4)
                    iTableNumberType = 3;
                int iArrayIndex = iIndex;
                string strEOL = string.Empty;
                string strSoilType = string.Empty;
                // Row iCtr starts at record iIndex + iCtr * iTableNumberType; the loop stops early
                // when that index passes the end of the list.
                for (int iCtr = 0; iCtr < iListNo; iCtr++)
                {

                    if (iArrayIndex + iCtr * iTableNumberType >= alRecords.Count)
                    { break; }

                    ArrayList alColumns = (ArrayList)alRecords[iArrayIndex + (iCtr * iTableNumberType)];
                    double rTestVal = 0.0;
                    double[] rValues = new double[16];
                    // Only type 98 records fill a row: column 3 is the stratum number and columns
                    // 5 to 11 hold the first seven values. Any other record leaves the number and
                    // values at 0, and the row is still drawn.
                    if ((int)alColumns[0] == 98)
                    {
                        rTestVal = (double)alColumns[3];
                        strEOL = alColumns[4].ToString();
                        for (var iCount = 0; iCount < 7; iCount++)
                        {
                            rValues[iCount] = (double)alColumns[5 + iCount];
                        }

                        // Continuation records are read without a type check, and their column 3
                        // replaces rTestVal, so the number shown comes from the last record read
                        // for the row. Only two values are taken from a third record, filling
                        // slots 14 and 15.
                        if (iTableNumberType > 1)
                        {
                            alColumns = (ArrayList)alRecords[iArrayIndex + (iCtr * iTableNumberType) + 1 ];
                            rTestVal = (double)alColumns[3];
                            strEOL = alColumns[4].ToString();
                            for (var iCount = 0; iCount < 7; iCount++)
                            {
                                rValues[iCount + 7] = (double)alColumns[5 + iCount];
                            }
                        }

                        if (iTableNumberType > 2)
                        {
                            alColumns = (ArrayList)alRecords[iArrayIndex + (iCtr * iTableNumberType) + 2 ];
                            rTestVal = (double)alColumns[3];
                            strEOL = alColumns[4].ToString();
                            for (var iCount = 0; iCount < 2; iCount++)
                            {
                                rValues[iCount + 14] = (double)alColumns[5 + iCount];
                            }

                        }
                    }


                    // Each row sits 0.35 below the previous one.
                    rY = rY - 0.35;
                    double rNumberX = dXA + 0.45;
                    // Two-digit numbers start 0.064 further left, and the branches below add small
                    // nudges per value: 15 lands at dXA + 0.45 - 0.064 + 0.02 = dXA + 0.406.
                    if (rTestVal > 9.5)
                    {
                        rNumberX = rNumberX - 0.064;
                    }
                    DrawingRoutines.LEVEL = 15;

                    if (rTestVal == 1)
                    {
                        WriteNumber(rNumberX + 0.03, rY + 0.07, 0.128, rTestVal, 0, -1);
                    }
                    else if (rTestVal == 11)
                    {
                        WriteNumber(rNumberX + 0.06, rY + 0.07, 0.128, rTestVal, 0, -1);
                    }
                    else if (rTestVal == 21)
                    {
                        WriteNumber(rNumberX + 0.0325, rY + 0.07, 0.128, rTestVal, 0, -1);
                    }
                    else if (rTestVal > 9 && rTestVal < 20)
                    {
                        WriteNumber(rNumberX + 0.02, rY + 0.07, 0.128, rTestVal, 0, -1);
                    }
                    else if (rTestVal == 20)
                    {
                        WriteNumber(rNumberX - (0.0175), rY + 0.07, 0.128, rTestVal, 0, -1);
                    }
                    else if (rTestVal > 20)
                    {
                        WriteNumber(rNumberX - 0.01, rY + 0.07, 0.128, rTestVal, 0, -1);
                    }
                    else
                    {
                        WriteNumber(rNumberX - 0.015, rY + 0.07, 0.128, rTestVal, 0, -1);
                    }

                    // Hexagon around the stratum number on LEVEL 16, 0.344 wide and 0.264 high,
                    // closed by returning to its first vertex.
                    DrawingRoutines.LEVEL = 16;

                    double rModifier = rY + 0.064;

                    WriteLineOrMove(dXA + 0.344 + 0.308, rModifier + 0.01, (int)PenOp.Move3);
                    WriteLineOrMove(dXA + 0.344 + 0.308 - 0.1, rModifier + 0.01 + 0.132, (int)PenOp.DrawSolid2);
                    WriteLineOrMove(dXA + 0.344 + 0.308 - 0.1 - 0.144, rModifier + 0.01 + 0.132, (int)PenOp.DrawSolid2);
                    WriteLineOrMove(dXA + 0.344 + 0.308 - 0.1 - 0.144 - 0.1, rModifier + 0.01, (int)PenOp.DrawSolid2);
                    WriteLineOrMove(dXA + 0.344 + 0.308 - 0.1 - 0.144, rModifier + 0.01 - 0.132, (int)PenOp.DrawSolid2);
                    WriteLineOrMove(dXA + 0.344 + 0.308 - 0.1, rModifier + 0.01 - 0.132, (int)PenOp.DrawSolid2);
                    WriteLineOrMove(dXA + 0.344 + 0.308, rModifier + 0.01, (int)PenOp.DrawSolid2);

                    // Values are laid out one column per boring in this order: unit weight, centre
                    // cohesion, bottom cohesion, then friction angle. Index iNumBorings is
                    // therefore the first centre-cohesion value and 3 * iNumBorings the friction
                    // angle; for 2 borings these are indexes 0, 2 and 6.
                    double rSoilVal = rValues[0];
                    double rSatWeight = rValues[iNumBorings];
                    double rLiquidLimit = rValues[iNumBorings * 3];
                    // The first matching branch wins. For example, 120, 0 and 30 fail the WATER,
                    // CH and ML tests and become SM. If nothing matches, for instance 64 with both
                    // other values 0, strSoilType keeps the previous row's value, which is empty
                    // for the first row.
                    if (rSoilVal < 64 && rSatWeight == 0 && rLiquidLimit == 0 )
                    {
                        strSoilType = "WATER";
                    }
                    else if (rSoilVal > 64 && rSatWeight > 0 && rLiquidLimit == 0)
                    {
                        strSoilType = "CH";
                    }
                    else if (rSatWeight > 0 && rLiquidLimit >= 0 && rLiquidLimit <= 25)
                    {
                        strSoilType = "ML";
                    }
                    else if (rLiquidLimit >= 25 && rLiquidLimit <= 31)
                    {
                        strSoilType = "SM";
                    }
                    else if (rLiquidLimit > 31 && rLiquidLimit <= 36)
                    {
                        strSoilType = "SP";
                    }
                    else if (rSoilVal < 110 && rLiquidLimit > 36)
                    {
                        strSoilType = "SL";
                    }
                    else if (rSoilVal >= 110 && rLiquidLimit > 36)
                    {
                        strSoilType = "RIPRAP";
                    }


                    DrawingRoutines.LEVEL = 14;
                    // The longer words start 0.2 further left than the two-letter codes.
                    if (strSoilType == "WATER" || strSoilType == "RIPRAP")
                        WriteTextString(dXA + 1.18, rY + 0.02, 0.128, strSoilType, 0, false);
                    else
                        WriteTextString(dXA + 1.38, rY + 0.02, 0.128, strSoilType, 0, false);



                    // One value per column after the soil type: 4 for one boring, 7 for two, 10
                    // for three and 16 for five. The 16-slot rValues array sets the cap.
                    int iLoops = Math.Min(7 + (iNumBorings - 2) * 3, 16);


                    for (int iCtr2 = 0; iCtr2 < iLoops; iCtr2++)
                    {
                        double rRemainder = 0.0;
                        // With several borings, value k is right-justified at dXA + k + 2.75,
                        // inside the column from 2 + k to 3 + k. With one boring the columns are
                        // two units wide: value k ends at 2k + 3.29, and the last value, the
                        // friction angle, ends at 8.75.
                        if (iNumBorings > 1)
                        {
                            rRemainder = dXA + ((iCtr2 + 1) - 0.25 + 1.35);
                        }
                        else
                        {
                            rRemainder = dXA + ((2.0 * (iCtr2 + 1)) - 0.2);

                            if (iCtr2 == 3)
                            { rRemainder = rRemainder - 0.2; }
                        }
                        DrawingRoutines.LEVEL = 15;
                        if (iNumBorings == 1)
                        {
                            // 62.5 is the only value shown with one decimal; the others use F0,
                            // which rounds, so 62.4 would show as 62.
                            if (rValues[iCtr2] == 62.5)
                            {
                                WriteRightJustifiedNumber(rRemainder + 0.99 + 0.5, rY + 0.02, 0.14, rValues[iCtr2], 0, 1);
                            }
                            else if ((iCtr2 + 1) % 4 == 0)
                            {
                                // For one boring, (k + 1) % 4 == 0 holds only at k = 3, the
                                // narrower friction column.
                                WriteRightJustifiedNumber(rRemainder + 1.15 , rY + 0.02, 0.14, rValues[iCtr2], 0, -1);
                            }
                            else if (iCtr2 == 6)            // Line for giving the whole number
                            {
                                // Value index 6 is floored before formatting so F0 cannot round it
                                // up: 32.7 shows as 32. With one boring, index 6 is never reached.
                                WriteRightJustifiedNumber(rRemainder + 0.99 + 0.5, rY + 0.02, 0.14, Math.Floor(rValues[iCtr2]), 0, -1);
                            }
                            else
                            {
                                WriteRightJustifiedNumber(rRemainder + 0.99 + 0.5, rY + 0.02, 0.14, rValues[iCtr2], 0, -1);
                            }
                        }
                        else
                        {
                            if (rValues[iCtr2] == 62.5)
                            {
                                WriteRightJustifiedNumber(rRemainder + 0.65, rY + 0.02, 0.14, rValues[iCtr2], 0, 1);
                            }
                            else if (iCtr2 == 6)            // Line for giving the whole number
                            {
                                WriteRightJustifiedNumber(rRemainder + 0.65, rY + 0.02, 0.14, Math.Floor(rValues[iCtr2]), 0, -1);
                            }
                            else
                            {
                                WriteRightJustifiedNumber(rRemainder + 0.65, rY + 0.02, 0.14, rValues[iCtr2], 0, -1);
                            }
                        }

                    }

                    DrawingRoutines.WEIGHT = 2;
                    DrawingRoutines.LEVEL = 13;
                    // Row separator from the right edge back to the left edge, 0.1 below the row's
                    // text.
                    WriteLineOrMove(dXA + rMaxLen, rY - 0.1, (int)PenOp.Move3);
                    WriteLineOrMove(dXA, rY - 0.1, (int)PenOp.DrawSolid2);
                }
                // The grid's bottom is the last row's separator; with no rows, rY ends equal to
                // dYA.
                rY = rY - 0.1;
                DrawingRoutines.LEVEL = 13;
                double rTestValue = 0.0;
                // Vertical grid lines run from rY up to dYA, two per pass at even and odd offsets.
                // With one boring the odd lines after 1 are skipped to match its two-unit columns,
                // giving lines at 0, 1, 2, 4, 6 and 8; the line at 9 comes after the loop.
                while (rTestValue < rMaxLen)
                {
                    WriteLineOrMove(dXA + rTestValue, rY, (int)PenOp.Move3);
                    WriteLineOrMove(dXA + rTestValue, dYA, (int)PenOp.DrawSolid2);

                    rTestValue = rTestValue + 1;
                    if (iNumBorings > 1 || (iNumBorings == 1 && rTestValue < 2.0))
                    {
                        WriteLineOrMove(dXA + rTestValue, rY, (int)PenOp.Move3);
                        WriteLineOrMove(dXA + rTestValue, dYA, (int)PenOp.DrawSolid2);
                    }
                    rTestValue = rTestValue + 1;
                }



                // The loop leaves rTestValue at the first even number past rMaxLen. Even widths,
                // from odd boring counts such as 12 for 3 borings, end the loop after the line at
                // 11, so the right edge at 12 is drawn here. One boring ends at 10 and draws its
                // edge at 9.
                if (iNumBorings == 1)
                {
                    WriteLineOrMove(dXA + rTestValue - 1.0, dYA, (int)PenOp.Move3);
                    WriteLineOrMove(dXA + rTestValue - 1.0, rY, (int)PenOp.DrawSolid2);
                }
                else
                {
                    if (iNumBorings % 2 == 1)
                    {
                        WriteLineOrMove(dXA + rTestValue, dYA, (int)PenOp.Move3);
                        WriteLineOrMove(dXA + rTestValue, rY, (int)PenOp.DrawSolid2);
                    }

                }



                // Only the first type 87 record for each tag number is drawn; later records with
                // the same number are skipped.
                System.Collections.Generic.Dictionary<int, int> dictBorings = new System.Collections.Generic.Dictionary<int, int>();

                // Tag records follow the rows directly, starting at iIndex + iListNo *
                // iTableNumberType, and the loop ends at the first record of another type.
                for (var iCtr = (iArrayIndex + (iListNo * iTableNumberType)); iCtr < alRecords.Count; iCtr++)
                {
                    ArrayList alRecord = (ArrayList)alRecords[iCtr];
                    if ((int)alRecord[0] != 87)
                        break;

                    // Columns 3 and 4 place the tag, columns 6, 7 and 9 feed the soil type test,
                    // and column 8 is the tag number. Reading a column that is missing or holds
                    // another type throws and ends the table.
                    double rBXX = (double)alRecord[3];
                    double rBYY = (double)alRecord[4];
                    int iBoreNum = (int)alRecord[5];
                    double rSoilValue = (double)alRecord[6];
                    double rLiquidLimit = (double)alRecord[7];
                    int iTextNum = (int)alRecord[8];
                    double rSatWeight = (double)alRecord[9];
                    double rColumn10 = (double)alRecord[10];
                    double rMinorX = (double)alRecord[12];
                    double rMaxorX = (double)alRecord[13];
                    if (dictBorings.ContainsKey(iTextNum))
                        continue;

                    dictBorings.Add(iTextNum, iTextNum);
                    // Same first-match test as the rows, with columns 6, 9 and 7 in place of the
                    // row values.
                    if (rSoilValue < 64 && rSatWeight == 0 && rLiquidLimit == 0)
                    {
                        strSoilType = "WATER";
                    }
                    else if (rSoilValue > 64 && rSatWeight > 0 && rLiquidLimit == 0)
                    {
                        strSoilType = "CH";
                    }
                    else if (rSatWeight > 0 && rLiquidLimit >= 0 && rLiquidLimit <= 25)
                    {
                        strSoilType = "ML";
                    }
                    else if (rLiquidLimit >= 25 && rLiquidLimit <= 31)
                    {
                        strSoilType = "SM";
                    }
                    else if (rLiquidLimit >= 31 && rLiquidLimit <= 36)
                    {
                        strSoilType = "SP";
                    }
                    else if (rSoilValue < 110 && rLiquidLimit > 36)
                    {
                        strSoilType = "SL";
                    }
                    else if (rSoilValue >= 110 && rLiquidLimit > 36)
                    {
                        strSoilType = "RIPRAP";
                    }

                    // Tag hexagon on LEVEL 23, 0.344 wide, with its left vertex at (rBXX, rBYY +
                    // 0.01).
                    DrawingRoutines.LEVEL = 23;
                    WriteLineOrMove(rBXX + 0.344, rBYY + 0.01, (int)PenOp.Move3);
                    WriteLineOrMove(rBXX + 0.244, rBYY + 0.142, (int)PenOp.DrawSolid2);
                    WriteLineOrMove(rBXX + 0.1, rBYY + 0.142, (int)PenOp.DrawSolid2);
                    WriteLineOrMove(rBXX, rBYY + 0.01, (int)PenOp.DrawSolid2);
                    WriteLineOrMove(rBXX + 0.1, rBYY - 0.122, (int)PenOp.DrawSolid2);
                    WriteLineOrMove(rBXX + 0.244, rBYY - 0.122, (int)PenOp.DrawSolid2);
                    WriteLineOrMove(rBXX + 0.344, rBYY + 0.01, (int)PenOp.DrawSolid2);

                    // Tag number on LEVEL 3, nudged by its width: 1 at +0.17, other single digits
                    // at +0.13, and two-digit numbers further left.
                    DrawingRoutines.LEVEL = 3;

                    if (iTextNum == 1)
                    {
                        WriteInteger(rBXX + 0.17, rBYY + 0.01, 0.128, iTextNum, 0);
                    }
                    else if (iTextNum < 10)
                    {
                        WriteInteger(rBXX + 0.13, rBYY + 0.01, 0.128, iTextNum, 0);
                    }
                    else if (iTextNum == 10)
                    {
                        WriteInteger(rBXX + 0.115, rBYY + 0.01, 0.128, iTextNum, 0);
                    }
                    else if (iTextNum == 11)
                    {
                        WriteInteger(rBXX + 0.150, rBYY + 0.01, 0.128, iTextNum, 0);
                    }
                    else if (iTextNum == 20)
                    {
                        WriteInteger(rBXX + 0.070, rBYY + 0.010, 0.128, iTextNum, 0);
                    }
                    else if (iTextNum == 21)
                    {
                        WriteInteger(rBXX + 0.1, rBYY + 0.01, 0.128, iTextNum, 0);
                    }
                    else if (iTextNum >= 22)
                    {
                        WriteInteger(rBXX + 0.075, rBYY + 0.01, 0.128, iTextNum, 0);
                    }
                    else
                    {
                        WriteInteger(rBXX + 0.12, rBYY + 0.01, 0.128, iTextNum, 0);
                    }

                    // Soil type on LEVEL 2, 0.5 to the right of the tag.
                    DrawingRoutines.LEVEL = 2;
                    WriteText(rBXX + 0.5, rBYY, 0.128, strSoilType, 0, false);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Draws a cross-over symbol: a small circle centred near the point and two leaders on
        /// opposite sides, each a 45-degree segment followed by a horizontal tail of 0.06. A dSIGN
        /// of +1 sends the upper leader right and the lower one left; -1 mirrors both.
        /// </summary>
        private static void CrossOver(double dXAP, double dYAP, double dSIGN)
        {
            DrawingRoutines.LEVEL = 21;
            WriteCircle(dXAP, dYAP+0.06, 0.061);
            Move(dXAP + dSIGN * 0.0431, dYAP + 0.0431);
            WriteSolidLine(dXAP + dSIGN * 0.1141, dYAP + 0.1141);
            WriteSolidLine(dXAP + dSIGN * 0.1741, dYAP + 0.1141);
            DrawingRoutines.LEVEL = 21;
            // This Move writes the upper leader as its own line element; the lower leader stays
            // queued until the next Move anywhere.
            Move(dXAP - dSIGN * 0.0431, dYAP - 0.0431);
            WriteSolidLine(dXAP - dSIGN * .1141, dYAP - 0.1141);
            WriteSolidLine(dXAP - dSIGN * .1741, dYAP - 0.1141);
        }

        /// <summary>
        /// Writes "g" in the Greek font, 0.051 to the right of and 0.01 above the point.
        /// </summary>
        private static void WriteGamma(double dXG, double dYG, double dTextH, double dRotation)
        {
            GreekLetter(dXG + (0.053 - 0.001 - 0.001), dYG + 0.01, dTextH, "g", dRotation);
        }

        /// <summary>
        /// Writes "V" in the Greek font with the same offset as WriteGamma; the two-argument form
        /// below uses a fixed height of 0.154 and an offset of 0.025.
        /// </summary>
        private static void WritePhi(double dXG, double dYG, double dTextH, double dRotation)
        {
            GreekLetter(dXG + (0.053 - 0.001 - 0.001), dYG + 0.01, dTextH, "V", dRotation);
        }
        private static void WritePhi(double dXG, double dYG)
        {
            GreekLetter(dXG + 0.025, dYG, 0.154, "V", 0);
        }

        /// <summary>
        /// Unboxes the column as a double. A missing column, or a value of another boxed type such
        /// as an int, returns -99.0. An out-of-range record index, or a record that is not an
        /// ArrayList, throws from the first line, outside the try, and reaches the caller.
        /// </summary>
        private static double GetDoubleFromRecord(ArrayList alRecords, int iRecordIndex, int iColumnIndex)
        {
            ArrayList alRecord = (ArrayList)alRecords[iRecordIndex];
            try
            {
                return (double)alRecord[iColumnIndex];
            }
            catch { }
            return -99.0;
        }

        /// <summary>
        /// Returns the record's type from column 0, or Error if that column is missing or cannot be
        /// unboxed; an out-of-range record index throws to the caller, as in GetDoubleFromRecord.
        /// </summary>
        private static DataFileParser.DrawingOperation GetRecordType(ArrayList alRecords, int iRecordIndex)
        {
            ArrayList alRecord = (ArrayList)alRecords[iRecordIndex];
            try
            {
                return (DataFileParser.DrawingOperation)alRecord[0];
            }
            catch { }
            return DataFileParser.DrawingOperation.Error;
        }

        /// <summary>
        /// Follows the same pattern with -99 as the failure value; a boxed double in the column
        /// also returns -99.
        /// </summary>
        private static int GetIntegerFromRecord(ArrayList alRecords, int iRecordIndex, int iColumnIndex)
        {
            ArrayList alRecord = (ArrayList)alRecords[iRecordIndex];
            try
            {
                return (int)alRecord[iColumnIndex];
            }
            catch { }
            return -99;
        }

        /// <summary>
        /// Converts any column value with ToString; a missing column gives an empty string.
        /// </summary>
        private static string GetStringFromRecord(ArrayList alRecords, int iRecordIndex, int iColumnIndex)
        {
            ArrayList alRecord = (ArrayList)alRecords[iRecordIndex];
            try
            {
                return alRecord[iColumnIndex].ToString();
            }
            catch { }
            return string.Empty;
        }

        /// <summary>
        /// Each record holds (x, y, pen) triplets from column 3 on, so triplet i is read from
        /// columns 3i + 3, 3i + 4 and 3i + 5; triplet 2 uses 9, 10 and 11. A missing triplet
        /// becomes -99.0, -99.0 and pen -99, and WriteLineOrMove ignores that pen.
        /// </summary>
        private static void GetArraysFromRecord(ArrayList alRecords, int iRecordIndex, ref double[] dX, ref double[] dY,
            ref int[] iPen, int iArrayLength)
        {
            try
            {
                for (int iCtr = 0; iCtr < iArrayLength; iCtr++)
                {
                    dX[iCtr] = GetDoubleFromRecord(alRecords, iRecordIndex, (iCtr + 1) * 3);
                    dY[iCtr] = GetDoubleFromRecord(alRecords, iRecordIndex, (iCtr + 1) * 3 + 1);
                    iPen[iCtr] = GetIntegerFromRecord(alRecords, iRecordIndex, (iCtr + 1) * 3 + 2);
                }
            }
            catch { }
        }
    #endregion
    #region Public Subroutines

    /// <summary>
    /// Draws a property tag for every SoilPropertiesInStrata record from iStartIndex, stopping at
    /// the first record of another type, so each boring draws only its own tags. Nothing is drawn
    /// if the record at iStartIndex is another type.
    /// </summary>
    private static void SoilPropertiesBox(ArrayList alRecords, int iStartIndex)
        {
            // Reads header columns 11 and 9, which MakeDrawing reads as rElLabel and rVertInt;
            // only their ratio is used, in rWidth3.
            double rXScale = GetDoubleFromRecord(alRecords, 0, 11);
            double dHScale = GetDoubleFromRecord(alRecords, 0, 9);

            if (DataFileParser.DrawingOperation.SoilPropertiesInStrata != GetRecordType(alRecords, iStartIndex))
                return;

            for ( int iListCtr = iStartIndex; iListCtr < alRecords.Count; iListCtr++ )
            {
                if (DataFileParser.DrawingOperation.SoilPropertiesInStrata != GetRecordType(alRecords, iListCtr))
                    break;
                // Each tag is stamped with its own record index rather than the boring record's.
                g_iCurrentRecord = iListCtr;
                g_sCurrentOperation = DataFileParser.DrawingOperation.SoilPropertiesInStrata.ToString();
                double[] dX = new double[4];
                double[] dY = new double[4];
                int[] iPen = new int[4];
                GetArraysFromRecord(alRecords, iListCtr, ref dX, ref dY, ref iPen, 4);

                // rWidth3 is the height between the first and fourth points, scaled by the header
                // ratio: dY values 10.2 and 10.0, with columns 11 and 9 at 1 and 100, give 0.002.
                // At or below 0.00135 the text size dYModifier drops from 0.135 to 0.115. Below
                // 0.00115 the tag is anchored 0.125 below the fourth point.
                double rWidth3 = (dY[0] - dY[3]) * rXScale / dHScale;
                double dYModifier = 0.135;
                if (rWidth3 <= 0.00135)
                    dYModifier = 0.115;
                
                //Soil Property Box
                if (rWidth3 < 0.00115)
                    dY[0] = dY[3] - 0.125;
                 
                // Tag hexagon on LEVEL 23, shifted from the first point by 0.75 * dYModifier to
                // the right and by 0.25 * dYModifier + 0.015 upward.
                LEVEL = 23;

                Move(dX[0] + 0.75 * dYModifier + 0.344, dY[0] + 0.25 * dYModifier + 0.015 + 0.01);
                WriteSolidLine(dX[0] + 0.75 * dYModifier + 0.244, dY[0] + 0.25 * dYModifier + 
                    0.015 + 0.142);

                WriteSolidLine(dX[0] + 0.75 * dYModifier + 0.1, dY[0] + 0.25 * dYModifier + 
                    0.015 + 0.142, 2);

                WriteSolidLine(dX[0] + 0.75 * dYModifier, dY[0] + 0.25 * dYModifier + 
                    0.015 + 0.01, 2);

                WriteSolidLine(dX[0] + 0.75 * dYModifier +  
                    0.108, dY[0] + 0.25 * dYModifier + 0.015 - 0.122, 2);

                WriteSolidLine(dX[0] + 0.75 * dYModifier + 0.244,
                    dY[0] + 0.25 * dYModifier + 0.015 - 0.122, 2);

                WriteSolidLine(dX[0] + 0.75 * dYModifier + 0.344, dY[0] + 0.25 * dYModifier + 
                    0.015 + 0.01, 2);

               LEVEL = 3;
               // The tag number comes from the pen slot of the second triplet and is nudged left
               // as its width grows.
               if (iPen[1] == 1)
               {
                   WriteInteger(dX[0] + 0.75 * dYModifier + 0.17, dY[0] + 0.25 * dYModifier + 0.03, 0.128, iPen[1], 0);
               }
               else if (iPen[1] == 11)
               {
                   WriteInteger(dX[0] + 0.75 * dYModifier + 0.14, dY[0] + 0.25 * dYModifier + 0.03, 0.128, iPen[1], 0);
               }
               else if (iPen[1] == 20)
               {
                   WriteInteger(dX[0] + 0.75 * dYModifier + 0.08, dY[0] + 0.25 * dYModifier + 0.03, 0.128,  iPen[1], 0);
               }
               else if ((iPen[1] >= 10 && iPen[1] < 20) || iPen[1] == 21)
               {
                   WriteInteger(dX[0] + 0.75 * dYModifier + 0.1, dY[0] + 0.25 * dYModifier + 0.03, 0.128, iPen[1], 0);
               }
               else if (iPen[1] > 21)
               {
                   WriteInteger(dX[0] + 0.75 * dYModifier + 0.070, dY[0] + 0.25 * dYModifier + 0.03, 0.128, iPen[1], 0);
               }
               else
               {
                   WriteInteger(dX[0] + 0.75 * dYModifier + 0.13, dY[0] + 0.25 * dYModifier + 0.03, 0.128, iPen[1], 0);
               }

                // Same first-match soil test as the table. dX[1] is the value later shown after
                // the gamma sign, dX[2] the first cohesion and dY[1] the value after the phi sign;
                // if nothing matches, the text stays empty.
                string strSoilText = string.Empty;
                if (dX[1] < 64 && dX[2] == 0 && dY[1] == 0)
                {
                    strSoilText = "WATER";
                }
                else if (dX[1] > 64 && dX[2] > 0 && dY[1] == 0)
                {
                    strSoilText = "CH";
                }
                else if (dX[2] > 0 && dY[1] >= 0 && dY[1] <= 25)
                {
                    strSoilText = "ML";
                }
                else if (dY[1] >= 25 && dY[1] <= 31)
                {
                    strSoilText = "SM";
                }
                else if (dY[1] >= 31 && dY[1] <= 36)
                {
                    strSoilText = "SP";
                }
                else if (dX[1] < 110 && dY[1] > 36)
                {
                    strSoilText = "SL";
                }
                else if (dX[1] >= 110 && dY[1] > 36)
                {
                    strSoilText = "RIPRAP";
                }


                LEVEL = 2;
                // The soil text, phi sign and first equals sign use 0.9 * dYModifier, while the
                // numbers and C labels use dYModifier itself.
                WriteText(dX[0] + 0.75 * dYModifier + 0.5 , dY[0] + 0.25 * dYModifier, 0.9 * dYModifier, 
                        strSoilText, 0, false);

               WritePhi(dX[0] + 0.75 * dYModifier + 0.1 + 1.3, dY[0] + 0.25 * dYModifier + 0.015, 
                       0.9 * dYModifier, 0.0);
               WriteText(dX[0] + 0.75 * dYModifier + 0.16 + 1.3, dY[0] + 0.05, 
                        0.9 * dYModifier, " = ", 0, false);
               
               LEVEL = 3;
               // Values are cast to int before writing, which truncates, so 32.9 shows as 32.
               WriteInteger(dX[0] + 4.1 * dYModifier + 1.3, dY[0] + 0.05, 
                        dYModifier, (int)dY[1], 0);

               LEVEL = 2;  
               WriteGamma(dX[0] + 6.8 * dYModifier + 0.07 + 1.3, 
                        dY[0] + 0.06, 0.1, 0.0);
               WriteText(dX[0] + 8.0 * dYModifier + 1.3,
                        dY[0] + 0.05 - 0.02, dYModifier, " = ", 0.0, false);

               LEVEL = 3;
               WriteInteger(dX[0] + 10.5 * dYModifier + 1.3, 
                           dY[0] + 0.05, dYModifier, (int)dX[1], 0);

               LEVEL = 2;
               WriteText(dX[0] + 15.0 * dYModifier + 1.3,
                               dY[0] + 0.05, dYModifier, "C", 0.0, false);
               WriteText(dX[0] + 15.0 * dYModifier + 0.18 + 1.3,
                               dY[0] + 0.05, dYModifier, "=", 0.0, false);

               LEVEL = 3;
               WriteInteger
               (
                   dX[0] + 19.0 * dYModifier - 0.21 + 1.3, 
                            dY[0] + 0.05, dYModifier, (int)dX[2], 0
               );
                   double rXXA;
                // In a narrow box, with rWidth3 below 0.0027, the second cohesion value stays on
                // the first line, 25 * dYModifier to the right. Otherwise it sits 0.3 * dYModifier
                // above the fourth point, 18 * dYModifier to the right; with dYModifier 0.135
                // these offsets are 3.375 and 2.43.
                if (rWidth3 < 0.0027)
                {
                    rXXA = dX[0] + 25 * dYModifier;
                    dY[3] = dY[0];
                }
                else
                {
                    rXXA = dX[0] + 18.0 * dYModifier;
                    dY[3] = dY[3] + 0.3 * dYModifier;
                }

               LEVEL = 2;
               WriteText(rXXA + 1.3, dY[3] + 0.05, dYModifier,
                               "C", 0.0, false);
               WriteText(rXXA + 0.18 + 1.3, dY[3] + 0.05, dYModifier,
                               "=", 0.0, false);
                
               LEVEL = 3;
               WriteInteger(rXXA + 4.5 * dYModifier - 0.26 + 1.3, dY[3] + 0.05,
                   dYModifier, (int)dY[2], 0);
            }
        }

        /// <summary>
        /// Draws an inverted triangle 0.14 wide with its apex at (dXP + 0.07, dYN - 0.12), then a
        /// base line through the apex from dXP - 0.03 to dXP + 0.17. The third arguments are
        /// ignored, and all segments stay queued as one line until the caller's next Move.
        /// </summary>
        private static void WaterSurface(double dXP, double dYN)
        {
            Move(dXP + 0.07, dYN - 0.12, 3);
            WriteSolidLine(dXP, dYN + 0.14 - 0.12, 2);
            WriteSolidLine(dXP + 0.14, dYN + 0.14 - 0.12, 2);
            WriteSolidLine(dXP + 0.07, dYN - 0.12, 2);

            WriteSolidLine(dXP - 0.03, dYN - 0.12, 2);
            WriteSolidLine(dXP + 0.17, dYN - 0.12, 2);
        }


        /// <summary>
        /// iType 3 draws the standard notes legend and 5 the general notes; any other value only
        /// sets LEVEL 11. Text is written directly, while rules and symbols go through the line
        /// queue and are flushed by the Move that follows them.
        /// </summary>
        private static void Notes(double dXB, double dYB, int iType)
        {
            DrawingRoutines.LEVEL = 11;

            // Standard notes
            if (iType == 3)
            {
                // Start
                Move(dXB + 2.0, dYB - 0.8 + 0.5 , 3);
                // "NOTES"
                WriteText(dXB + 2.0, dYB - 0.8 + 0.5, 0.18, "NOTES", 0.0, false);
                // Rule under "NOTES" from 0.1 left of the title to dXB + 3.0; this Move drops the
                // single start point queued just above.
                Move(dXB + 2.0 - 0.1, dYB - 0.8 + 0.5 - 0.13, 3);
                // Line
                WriteSolidLine(dXB + 3.0, dYB - 0.8 + 0.5 - 0.13, 2);


                dYB = dYB - 0.9;
                // "-- ANGLE OF INTERNAL FRICTION, DEGREES"
                WriteText(dXB + 0.24, dYB, 0.12, "-- ANGLE OF INTERNAL FRICTION, DEGREES", 0.0, false);
                // "@"
                WritePhi(dXB - 0.02, dYB -  0.02);
                dYB = dYB - 0.3;
                // C = UNIT COHESION, P.S.F.
                WriteText(dXB, dYB, 0.12, "C -- UNIT COHESION, P.S.F.", 0.0, false);
                dYB = dYB - 0.3;
                // "-- STATIC WATER SURFACE"
                WriteText(dXB + 0.24, dYB, 0.12, "-- STATIC WATER SURFACE" , 0.0, false);
                // Symbol for water surface
                WaterSurface(dXB - 0.03, dYB + 0.05);
                dYB = dYB - 0.3;
                // D = Horizontal driving force
                WriteText(dXB, dYB, 0.12, "D -- HORIZONTAL DRIVING FORCE IN POUNDS", 0.0, false);
                dYB = dYB - 0.3;
                // R = Horizontal Resisting Force
                WriteText(dXB, dYB, 0.12, "R -- HORIZONTAL RESISTING FORCE IN POUNDS", 0.0, false);
                dYB = dYB - 0.3;
                // A = Active wedge
                WriteText(dXB, dYB, 0.12, "A -- AS A SUBSCRIPT, REFERS TO ACTIVE WEDGE", 0.0, false);
                dYB = dYB - 0.3;
                // B = Central Block
                WriteText(dXB, dYB, 0.12, "B -- AS A SUBSCRIPT, REFERS TO CENTRAL BLOCK", 0.0, false);
                dYB = dYB - 0.3;
                // P = Passive Wedge
                WriteText(dXB, dYB, 0.12, "P -- AS A SUBSCRIPT, REFERS TO PASSIVE WEDGE", 0.0, false);
                dYB = dYB - 0.58;
                // FACTOR OF SAFETY
                WriteText(dXB, dYB, 0.12, "FACTOR OF SAFETY =", 0.0, false);
                // R_A + R_B + R_P
                WriteText(dXB + 2.4, dYB + 0.18, 0.12, " R  + R  + R", 0.0, false);
                // D_A - D_P
                WriteText(dXB + 2.4, dYB - 0.18, 0.12, "   D  -  D", 0.0, false);
                //A
                WriteText(dXB + 2.4 + 0.25, dYB + 0.14, 0.065 , "A", 0.0, false);
                //B
                WriteText(dXB + 3.33, dYB + 0.14, 0.065, "B", 0.0, false);
                //P
                WriteText(dXB + 3.98, dYB + 0.14, 0.065, "P", 0.0, false);
                // A
                WriteText(dXB + 2.92, dYB - 0.22, 0.065, "A", 0.0, false);
                // P
                WriteText(dXB + 3.66, dYB - 0.22, 0.065, "P", 0.0, false);

                // Line
                Move(dXB + 2.5, dYB, 3);
                // Fraction bar of the factor of safety formula, between the numerator at +0.18 and
                // the denominator at -0.18.
                WriteSolidLine(dXB + 4.1, dYB, 2);
                  // This Move writes the bar now as its own element instead of leaving it queued.
                  Move(dXB + 4.1, dYB);
            }
            // General notes
             else if (iType == 5)
            {
                DrawingRoutines.LEVEL = 12;
                // Start
                Move(dXB + 1.5, dYB - 0.1, 3);
                
                WriteText(dXB + 0.8, dYB - 0.1, 0.14, "GENERAL NOTES:", 0, false);
                dYB = dYB - 0.15;
                // Underline 3.7 long, written at once by the Move that follows it.
                Move(dXB, dYB - 0.1 , 3);
                WriteSolidLine(dXB + 3.7, dYB - 0.1, 2);
                Move(dXB + 3.7, dYB - 0.1);
                dYB = dYB - 0.28;
                // "CLASSIFICATION, STRATIFICATION, SHEAR"
                WriteText(dXB, dYB, 0.09, "CLASSIFICATION, STRATIFICATION, SHEAR", 0.0, false);
                dYB = dYB - 0.24;
                // "STRENGTH, AND UNIT WEIGHT OF THE SOIL"
                WriteText(dXB, dYB, 0.09, "STRENGTH, AND UNIT WEIGHT OF THE SOIL", 0.0, false);
                dYB = dYB - 0.24;
                // "WERE BASED ON THE RESULTS OF UNDISTURBED"
                WriteText(dXB, dYB, 0.09, "WERE BASED ON THE RESULTS OF UNDISTURBED", 0.0, false);
                dYB = dYB - 0.24;
                // "BORINGS. SEE BORING DATA PLATES.
                WriteText(dXB, dYB, 0.09, "BORINGS. SEE BORING DATA PLATES.", 0.0, false);
             }
        }


        /// <summary>
        /// Draws the 10 by 1 header box for the wedge data table, with its top-left at (dXB, dYB).
        /// The grid is on LEVEL 17 at weight 2 and the labels on LEVEL 18 at weight 3. Group titles
        /// sit above a line at -0.62 for columns 0 to 2 and at -0.5 for columns 2 to 9. The lower
        /// cells, one unit each, are NO., ELEV., R A, R B, R P, D A, minus D P, RESISTING and
        /// DRIVING, and FACTOR OF SAFETY fills column 9 to 10.
        /// </summary>
        private static void DataBox(double dXB, double dYB)
        {
            double rSize = (0.1);
            // Subscript height for the A, B and P letters under R and D.
            double rAdjust = 0.09;
            double rFSize = (0.1 + 0.04);


            //Data Drive
            WEIGHT = 2;
            LEVEL = 17;

            Move(dXB, dYB, 3);
            WriteSolidLine(dXB + 10.0, dYB, 2);
            WriteSolidLine(dXB + 10.0, dYB - 1.0, 2);
            WriteSolidLine(dXB, dYB - 1.0, 2);
            WriteSolidLine(dXB, dYB, 2);

            // Labels are 0.125 high after this step.
            rSize = rSize + 0.025;
            rFSize = rFSize + 0.025;

            WEIGHT = 3;
            LEVEL = 18;
            WriteText(dXB + 0.56, dYB - 0.2, rSize, "ASSUMED", 0, false);
            WriteText(dXB + 0.06, dYB - 0.5, rSize, "FAILURE", 0, false);
            WriteText(dXB + 1.06, dYB - 0.5, rSize, "SURFACE", 0, false);
            WEIGHT = 2;
            LEVEL = 17;
            Move(dXB + 2.0, dYB - 0.62, 3);
            WriteSolidLine(dXB, dYB - 0.62, 2);
            WEIGHT = 3;
            LEVEL = 18;
            WriteText(dXB + 0.35, dYB  - 0.81, rSize, "NO.", 0, 3);

            WEIGHT = 2;
            LEVEL = 17;
            Move(dXB + 1.0, dYB - 0.62, 3);
            WriteSolidLine(dXB + 1.0, dYB - 1.0, 2);
            WEIGHT = 3;
            LEVEL = 18;
            WriteText(dXB + 1.24, dYB  - 0.81, rSize, "ELEV.", 0, 5);


            WEIGHT = 2;
            LEVEL = 17;
            Move(dXB + 2.0, dYB, 3);
            WriteSolidLine(dXB + 2.0, dYB - 1.0, 2);

            WEIGHT = 3;
            LEVEL = 18;
            WriteText(dXB + 2.53, dYB  - 0.25, rSize, "RESISTING FORCES", 0, 16);
            WriteText(dXB + 2.39, dYB  - 0.81, rSize, "R", 0, 1);
            WriteText(dXB + 2.55, dYB  - 0.85, rAdjust, "A", 0, 1);
            WriteText(dXB + 3.39, dYB  - 0.81, rSize, "R", 0, 1);
            WriteText(dXB + 3.55, dYB  - 0.85, rAdjust, "B", 0, 1);
            WriteText(dXB + 4.39, dYB  - 0.81, rSize, "R", 0, 1);
            WriteText(dXB + 4.55, dYB  - 0.85, rAdjust, "P", 0, 1);


            WEIGHT = 2;
            LEVEL = 17;
            Move(dXB + 5.0, dYB, 3);
            WriteSolidLine(dXB + 5.0, dYB - 1.0, 2);
            // The third argument is ignored, so this continues the path along the bottom from 5 to
            // 3 and then up to -0.5, forming the divider at 3.
            WriteSolidLine(dXB + 3.0, dYB - 1.0, 3);
            WriteSolidLine(dXB + 3.0, dYB - 0.5, 2);

            Move(dXB + 4.0, dYB - 0.5, 3);
            WriteSolidLine(dXB + 4.0, dYB - 1.0, 2);
            WEIGHT = 3;
            LEVEL = 18;
            WriteText(dXB + 5.38, dYB  - 0.81, rSize, "D", 0, 1);
            WriteText(dXB + 5.53, dYB  - 0.85, rAdjust, "A", 0, 1);

            WEIGHT = 2;
            LEVEL = 17;
            // Short 0.1 dash before the second D, acting as the minus sign in D A - D P.
            Move(dXB + 6.24, dYB - 0.8, 3);
            WriteSolidLine(dXB + 6.34, dYB - 0.8, 2);
            WEIGHT = 3;
            LEVEL = 18;
            WriteText(dXB + 6.44, dYB  - 0.81, rSize, "D", 0, 1);
            WriteText(dXB + 6.6, dYB  - 0.85, rAdjust, "P", 0, 1);

            WEIGHT = 2;
            LEVEL = 17;
            Move(dXB + 7.0, dYB, 3);
            WriteSolidLine(dXB + 7.0, dYB - 1.0, 2);

            WEIGHT = 2;
            LEVEL = 17;
            Move(dXB + 6.0, dYB - 1.0, 3);
            WriteSolidLine(dXB + 6.0, dYB - 0.5, 2);
            WEIGHT = 3;
            LEVEL = 18;
            WriteText(dXB + 5.1, dYB  - 0.25, rSize, "DRIVING FORCES", 0, 14);
            WriteText(dXB + 7.44, dYB  - 0.125, rSize, "SUMMATION", 0, 9);
            WriteText(dXB + 7.44, dYB  - 0.375, rSize, "OF FORCES", 0, 9);
            // The two lower summation labels are 0.015 smaller to fit their one-unit cells.
            WriteText(dXB + 8.14, dYB  - 0.81, rSize - 0.015, "DRIVING", 0, 7);
            WriteText(dXB + 7.03, dYB  - 0.81, rSize - 0.015, "RESISTING", 0, 9); 
            WEIGHT = 2;
            LEVEL = 17;
            Move(dXB + 8.0, dYB - 0.5, 3);
            WriteSolidLine(dXB + 8.0, dYB - 1.0, 2);

            WEIGHT = 2;
            LEVEL = 17;
            Move(dXB + 9.0, dYB, 3);
            WriteSolidLine(dXB + 9.0, dYB - 1.0, 2);
            WEIGHT = 3;
            LEVEL = 18;
            WriteText(dXB + 9.12, dYB - 0.18, rSize, "FACTOR", 0, 6);
            WriteText(dXB + 9.39, dYB - 0.48, rSize, "OF", 0, 2);

            WriteText(dXB + 9.12, dYB - 0.78, rSize, "SAFETY", 0, 6);
            WEIGHT = 2;
            LEVEL = 17;
            Move(dXB + 9.0, dYB, 3);
            WriteSolidLine(dXB + 9.0, dYB - 1.0, 2);
            // Middle line at -0.5 from 9 back to 2, under the group titles; it stays queued until
            // the next Move.
            Move(dXB + 9.0, dYB - 0.5, 3);
            WriteSolidLine(dXB + 2.0, dYB - 0.5, 2);
        }

        /// <summary>
        /// Builds the whole drawing: resets the shared state, validates the header, prepares and
        /// opens a temporary copy of the seed file, attaches the cell library, dispatches every
        /// record from index 1 and saves to sOutputDGNFile. Any exception that reaches the outer
        /// catch is reported as "Error: " plus its message and ends the call, so a failure before
        /// SaveAs saves nothing.
        /// </summary>
        public static void MakeDrawing(string sDataFileName, string sSeedFileName, 
                string sCellLibraryName, ArrayList alRecords, string sOutputDGNFile, System.ComponentModel.BackgroundWorker bgw)
        {
            try
            {
                
                
                // Resets state left by a previous drawing; the queue is emptied so no points carry
                // over.
                g_dLastY = 0.0;
                g_dLastX = 0.0;
                g_dOriginY = 0.0;
                g_dOriginX = 0.0;
                g_linePtArray.Clear();
                // WriteElement divides this base by the model's UORsPerSubUnit.
                UOR = 1000.0;
                COLOR = -1;
                WEIGHT = 2;
                LEVEL = 4;

                // Counts Move pens across all Border records; the count decides their weight.
                int iBorderCtr = 0;
                // Starts at the opposite extremes so the first profile point sets both values.
                double rXMax = -99999;
                // rXMax and rXMin track the largest and smallest X drawn by profile lines; the
                // horizontal scale uses them to trim its ends.
                double rXMin = 99999;

                // Record 0 must be the header; an empty list throws here and reaches the outer
                // catch.
                if (DataFileParser.DrawingOperation.Header != GetRecordType(alRecords, 0))
                {
                    Program.UpdateOutput("Invalid data format - header record missing");
                    return;
                }

                double rXScale = GetDoubleFromRecord(alRecords, 0, 3);
                double rHScale = GetDoubleFromRecord(alRecords, 0, 4);
                double rHorizontalOffset = GetDoubleFromRecord(alRecords, 0, 5);
                // Percent increase
                double rPercentIncrease = GetDoubleFromRecord(alRecords, 0, 6);
                // Steady surcharge
                double rSteadySurcharge = GetDoubleFromRecord(alRecords, 0, 7);
                // Non-steady surcharge
                double rNonSteadySurcharge = GetDoubleFromRecord(alRecords, 0, 8);
                // rVertInt steps the vertical scale labels, rHorizontalInc the horizontal ones,
                // and iDisplayUnits sets the horizontal label direction and the cross-over mirror.
                double rVertInt = GetDoubleFromRecord(alRecords, 0, 9);
                double rHorizontalInc = GetDoubleFromRecord(alRecords, 0, 10);
                double rElLabel = GetDoubleFromRecord(alRecords, 0, 11);
                int iDisplayUnits = GetIntegerFromRecord(alRecords, 0, 12);
                
                double rXXT = 0.0;
                double rYYT = 0.0;
                double dRadiusX = 0.0;
                double dRadiusY = 0.0;
                int iLetNum = 0;
                int iCircNum = 0;
                int iDataRows = 0;

                // The seed is copied into the temp directory under its own file name and
                // registered in Program.TemporaryFiles; the copy, not the seed, is opened and
                // drawn into.
                string strPath = System.IO.Path.GetTempPath();
                string strFileName = System.IO.Path.GetFileName(sSeedFileName);
                string strOutputFile = System.IO.Path.Combine(strPath, strFileName);
                Program.TemporaryFiles.Add(strOutputFile);

                g_alElements.Clear();
                try
                {
                    File.Copy(sSeedFileName, strOutputFile, true);
                }
                catch (IOException)
                {
                    // Rename file in Temp Directory
                    strOutputFile = Path.Combine(strPath, DateTime.Now.Ticks.ToString() + Path.GetExtension(sSeedFileName));
                    // If the first copy throws an IOException, a name built from the current tick
                    // count and the seed's extension is used, and the first path also stays in the
                    // list.
                    File.Copy(sSeedFileName, strOutputFile, true);
                    Program.TemporaryFiles.Add(strOutputFile);
                }

                MicroStationDGN.DesignFile controlDgn = null;
                try
                {
                    // The application is hidden while the copy opens. If opening throws,
                    // Program.KillUstn and Program.OpenWithStartInfo run once and the open is
                    // retried; a second failure reaches the outer catch.
                    Program.MSApp.Visible = false;
                    controlDgn = Program.MSApp.OpenDesignFile(strOutputFile, false, MsdV7Action.msdV7ActionAskUser);
                }
                catch (Exception)
                {
                    // Possible that UstnCtl is not running, try starting an new instance 
                    Program.KillUstn();
                    Program.OpenWithStartInfo();
                    Program.MSApp.Visible = false;
                    controlDgn = Program.MSApp.OpenDesignFile(strOutputFile, false, MsdV7Action.msdV7ActionAskUser);
                }

           
                   // A library not found at its given path is looked for by file name next to the
                   // executable; if it is still not found, a message is reported and drawing goes
                   // on.
                   if (!File.Exists(sCellLibraryName))
                   {
                       // Look in same directory as excutable                     
                       sCellLibraryName = System.IO.Path.Combine(
                                       System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath),
                                       System.IO.Path.GetFileName(sCellLibraryName));
                       if (!File.Exists(sCellLibraryName))
                           Program.UpdateOutput(string.Format("Cell library '{0}' not found.", sCellLibraryName));
                   }
                   if (File.Exists(sCellLibraryName))
                   {
                       try
                       {

                           // Attach failures are ignored and drawing continues.
                           Program.MSApp.AttachCellLibrary(sCellLibraryName, MicroStationDGN.MsdConversionMode.msdConversionModePrompt);
                       }
                       catch { }
                   }
                

                // Taken after the file is open; every write in WriteElement goes to this model.
                g_ActiveModelRef = Program.MSApp.ActiveModelReference;
                  
                    
                System.DateTime dtStartTime = System.DateTime.Now;
                // This loop repeats for each instruction record in alRecords
                for (int iCtr = 1; iCtr < alRecords.Count;  iCtr++)
                {
                    // Records read ahead by a case, such as the TextString after
                    // GeneralNotesAndLocation or the property records after a boring, still come
                    // up here later. They match no case and draw nothing a second time.
                    DataFileParser.DrawingOperation iOp = GetRecordType(alRecords, iCtr);
                    g_iCurrentRecord = iCtr;
                    g_sCurrentOperation = iOp.ToString();
                    if (bgw != null)
                    {
                        // Progress is the record index as a percentage of the list length: record
                        // 50 of 200 reports 25.
                        bgw.ReportProgress((int)((double)g_iCurrentRecord / alRecords.Count * 100), "FileProgress");
                    }
                    // Fresh arrays are made for every record, so values never carry over between
                    // records.
                    double[] dX = new double[4];
                    double[] dY = new double[4];
                    int[] iPen = new int[4];

                    switch (iOp)
                    {
                        
                        // Each of the four triplets goes through the pen logic on LEVEL 6. Draw
                        // points below 9998 also widen rXMin and rXMax, which HorizontalScale
                        // uses, so profile records must come before the scale record.
                        case DataFileParser.DrawingOperation.Profiles:
                            {
                                GetArraysFromRecord(alRecords, iCtr, ref dX, ref dY, ref iPen, 4);
                                for (int iCtX = 0; iCtX < 4; iCtX++)
                                {
                                    LEVEL = 6;
                                    WEIGHT = 2;
                                    WriteLineOrMove(dX[iCtX], dY[iCtX], iPen[iCtX]);

                                    if (iPen[iCtX] == (int)PenOp.DrawSolid2 || iPen[iCtX] == (int)PenOp.DrawDashed25)
                                    {
                                        if (dX[iCtX] < 9998)
                                        {
                                            rXMax = Math.Max(rXMax, dX[iCtX]);
                                            rXMin = Math.Min(rXMin, dX[iCtX]);
                                        }
                                    }
                                }
                                break;
                            }
                       
                        // The first Move across all Border records leaves WEIGHT at 2, and from
                        // the second Move on it is 4. The first outline still gets weight 2
                        // because its points were queued before the second Move changed WEIGHT.
                        case DataFileParser.DrawingOperation.Border:
                            {
                                GetArraysFromRecord(alRecords, iCtr, ref dX, ref dY, ref iPen, 4);

                                for (int iCtX = 0; iCtX < 4; iCtX++)
                                {
                                    LEVEL = 4;
                                    if (iPen[iCtX] == (int)PenOp.Move3)
                                    {
                                        iBorderCtr = iBorderCtr + 1;
                                    }
                                    if (iBorderCtr > 1)
                                    {
                                        WEIGHT = 4;
                                    } 
                                    else
                                    {
                                        WEIGHT = 2;
                                    }
                                    
                                    WriteLineOrMove(dX[iCtX], dY[iCtX], iPen[iCtX]);
                                }
                                break;
                            }

                        case DataFileParser.DrawingOperation.PhreaticSurface:
                            {
                                 GetArraysFromRecord(alRecords, iCtr, ref dX, ref dY, ref iPen, 4);
                                for (int iCtX = 0; iCtX < 4; iCtX++)
                                {
                                    LEVEL = 7;
                                    WEIGHT = 2;
                                    // Every pen other than 3 becomes 25, so all draws here are
                                    // queued as dashed points, and BuildLineFromList puts them on
                                    // LEVEL 7 with color 7.
                                    WriteLineOrMove(dX[iCtX], dY[iCtX], iPen[iCtX] == (int)PenOp.Move3 ? (int)PenOp.Move3 : (int)PenOp.DrawDashed25);

                                }
                                break;
                            }

                        // Draws text only when the next record, read ahead, is a TextString. Its
                        // column 3 is the string, triplet 0 the position, dY[1] the height and
                        // dX[1] the rotation in degrees. A string containing the district phrase
                        // tested below is drawn at 90 percent of that height.
                        case DataFileParser.DrawingOperation.GeneralNotesAndLocation:

                            LEVEL = 22;
                            GetArraysFromRecord(alRecords, iCtr, ref dX, ref dY, ref iPen, 4);

                            string strT;
                            if (DataFileParser.DrawingOperation.TextString == GetRecordType(alRecords, iCtr + 1))
                            {
                                strT = GetStringFromRecord(alRecords, iCtr + 1, 3);
                                if (strT.Contains("U.S. ARMY ENGINEER DISTRICT"))
                                {
                                    WriteText(dX[0], dY[0], dY[1] * 0.9, strT, dX[1], false);
                                }
                                else
                                {
                                    WriteText(dX[0], dY[0], dY[1], strT, dX[1], false);
                                }
                            }
                            
                            break;

                        
                        // Triplet 0 is the left end of the axis, triplet 1 the right end and dX[2]
                        // the first label value. The title sits 1 left of the midpoint and 0.5
                        // above the axis. Each axis end is pulled in by 1 when the profiles stop
                        // at least 1 short of it. Ticks one unit apart run from dX[0] while below
                        // rXMax + 1, with labels stepping by rHorizontalInc: down when
                        // iDisplayUnits is 1 or more, up otherwise.
                        case DataFileParser.DrawingOperation.HorizontalScale:
                            {
                                LEVEL = 5;
                                WEIGHT = 2;
                                GetArraysFromRecord(alRecords, iCtr,  ref dX, ref dY, ref iPen, 4);
                             
                                double middleArray = (dX[0] + dX[1]) / 2 - 1;
                                WriteText(middleArray, dY[0] + 0.5, 0.128, "DISTANCE IN FEET", 0.0, false);
                                // If no Profiles record came first, rXMax is still -99999 and
                                // rXMin 99999, so both ends are pulled in and the tick loop draws
                                // nothing.
                                if (dX[1] > rXMax && dX[1] - rXMax >= 1)
                                {
                                    Move(dX[1] - 1, dY[1]);                    
                                }
                                else
                                {
                                    Move(dX[1], dY[1]);
                                }


                                bool bAdjusted = false;
                                // When the left end is trimmed, the tick at dX[0] is skipped. With
                                // iDisplayUnits 1, dX[2] 100 and increment 10, the label starts at
                                // 110 and falls back to 100 after the skipped step, so the first
                                // drawn tick, at dX[0] + 1, reads 100 and the next reads 90.
                                if (dX[0] < rXMin && rXMin - dX[0] >= 1)
                                {
                                    bAdjusted = true;
                                    WriteSolidLine(dX[0] + 1, dY[0]);
                                    middleArray = dX[2] + rHorizontalInc;
                                }
                                else
                                {
                                    WriteSolidLine(dX[0], dY[0]);
                                    middleArray = dX[2];
                                }

                                for (double rTickX = dX[0]; rTickX < rXMax + 1 ; rTickX++)
                                {
                                    if (!bAdjusted)
                                    {
                                        LEVEL = 5;
                                        Move( rTickX, dY[0] - 0.25);
                                        WriteSolidLine(rTickX, dY[0]);
                                        LEVEL = 3;

                                        // Labels are shifted left by width: 0.125 for positive
                                        // values, 0.06 for zero and 0.27 for negatives with their
                                        // minus sign. The value is cast to int, which truncates
                                        // toward zero.
                                        if (middleArray > 0)
                                            WriteInteger(rTickX - 0.125,  dY[0] + 0.14, 0.154, ((int)middleArray), 0.0);
                                        else if (middleArray == 0)
                                            WriteInteger(rTickX - 0.06, dY[0] + 0.14, 0.154, ((int)middleArray), 0.0);
                                        else
                                            WriteInteger(rTickX - 0.27, dY[0] + 0.14, 0.154, ((int)middleArray), 0.0);
                                    }
                                    bAdjusted = false;
                                    if (iDisplayUnits >= 1)
                                    {
                                        middleArray = middleArray - rHorizontalInc;
                                    }
                                    else
                                    {
                                        middleArray = middleArray + rHorizontalInc;
                                    }
                                }
                                break;
                            }

                        
                        // Draws the axis from triplet 1 to triplet 0 on LEVEL 5, with the title
                        // rotated 90 degrees, 0.878 to its right. Ticks go one unit apart upward
                        // from dY[0] and point left. Labels start at dX[2] and grow by rVertInt
                        // while they do not exceed dY[2], so -20, 40 and an interval of 10 give
                        // seven ticks labelled -20 to 40. rVertInt must be positive for the loop
                        // to end.
                        case DataFileParser.DrawingOperation.RightVerticalScale:
                            {
                                GetArraysFromRecord(alRecords, iCtr, ref dX, ref dY, ref iPen, 4);
                                
                                WEIGHT = 2;
                                LEVEL = 5;
                                Move(dX[1], dY[1]);
                                WriteSolidLine(dX[0], dY[0]);
                                LEVEL = 2;
                                WriteText(dX[0] + 0.878, (dY[0] + dY[1]) / 2 - 1.7, 0.128, "ELEVATIONS IN FEET N.A.V.D. 88", 90.0, false);
                                double rElValue = dY[0];
                                double rElEval = dX[2];
                                while (rElEval <= dY[2])
                                {
                                    LEVEL = 5;
                                    Move(dX[0], rElValue);
                                    WriteSolidLine(dX[0] - 0.25, rElValue);
                                    LEVEL = 3;
                                    WriteInteger(dX[0] + 0.08, rElValue, 0.154, (int)rElEval, 0.0);

                                    rElValue = rElValue + 1.0;

                                    rElEval = rElEval + rVertInt;
                                }
                                break;
                            }

                        // Mirrors the right scale: the ticks point right and the labels are
                        // right-justified, ending 0.03 left of the axis.
                        case DataFileParser.DrawingOperation.LeftVerticalScale:
                            {
                                GetArraysFromRecord(alRecords, iCtr, ref dX, ref dY, ref iPen, 4);
                                WEIGHT = 2;
                                LEVEL = 5;
                                Move(dX[1], dY[1]);
                                WriteSolidLine(dX[0], dY[0]);
                                LEVEL = 2;
                                WriteText(dX[0] - 0.878, (dY[0] + dY[1]) / 2 - 1.7, 0.128, "ELEVATIONS IN FEET N.A.V.D. 88", 90.0, false);                               
                                double rElValue = dY[0];
                                double rElEval = dX[2];
                                while (rElEval <= dY[2])
                                {
                                    LEVEL = 5;
                                    Move(dX[0], rElValue);
                                    WriteSolidLine(dX[0] + 0.25, rElValue);
                                    LEVEL = 3;
                                    WriteRightJustifiedNumber(dX[0] - 0.03, rElValue, 0.154, (int)rElEval, 0.0, -1);
                                    rElValue = rElValue + 1.0;
                                    rElEval = rElEval + rVertInt;
                                }
                                break;
                            }

                        
                        // Draws the data box at triplet 0 and sets the first row's anchor to the
                        // box's bottom edge. The pen of triplet 1 is the number of wedge rows
                        // expected, which WedgeData counts down.
                        case DataFileParser.DrawingOperation.LocationOfDataBoxAndData:
                            {                               
                                GetArraysFromRecord(alRecords, iCtr, ref dX, ref dY, ref iPen, 4);
                                DataBox(dX[0], dY[0]);
                                rXXT = dX[0];
                                rYYT = dY[0] - 1.0;
                                dRadiusX = rXXT;
                                dRadiusY = rYYT;
                                iDataRows = iPen[1];
                                break;
                            }

                        
                        // Draws one table row, only when the next record is a WedgeDataLine. Its
                        // columns 6 to 11 fill values 0 to 5. Value 6 is the sum of values 1 to 3
                        // and value 7 is value 4 minus value 5, so 100, 200 and 300 give 600, and
                        // 500 and 50 give 450. Value 8, the factor of safety, comes from column
                        // 12.
                        case DataFileParser.DrawingOperation.WedgeData:
                            {
                                GetArraysFromRecord(alRecords, iCtr, ref dX, ref dY, ref iPen, 4);
                                if (DataFileParser.DrawingOperation.WedgeDataLine == GetRecordType(alRecords, iCtr + 1))
                                {
                                    double[] rValues = new double[9];
                                    for (int iCount = 0; iCount < 6; iCount++)
                                    {
                                        rValues[iCount] = GetDoubleFromRecord(alRecords, iCtr + 1, 6 + iCount);
                                    }
                                        rValues[6] = rValues[1] + rValues[2] + rValues[3];
                                        rValues[7] = rValues[4] - rValues[5];
                                        rValues[8] = GetDoubleFromRecord(alRecords, iCtr + 1, 12);
                                        
                                        LEVEL = 17;
                                    // Over the offsets below, the row anchor rYYT moves down 0.31
                                    // per row.
                                    dX[0] = rXXT;
                                    Move(dX[0], rYYT);
                                    rYYT = rYYT - 0.35;
                                    WriteSolidLine(dX[0], rYYT + 0.05);
                                    dX[0] = dX[0] + 0.25;
                                    rYYT = rYYT + 0.25;
                                    
                                        

                                       // A circle with the current wedge letter goes at 0.25 and
                                       // one with iCircNum + 1 at 0.75, both in the NO. column.
                                       LEVEL = 20;
                                    WriteCircle(dX[0], rYYT + 0.09, 0.128);
                                       dX[0] = dX[0] - 0.03;
                                       rYYT = rYYT - 0.23;
                                       LEVEL = 18;
                                       // Clamped so that letters past Z show "ERR".
                                       iLetNum = Math.Min(iLetNum, g_sArrayLetters.Length - 1);
                                    WriteText(dX[0] - 0.0125, rYYT + 0.192, 0.128, g_sArrayLetters[iLetNum] , 0.0, false);
                               
                                    dX[0] = rXXT + 0.75;
                                    rYYT = rYYT + 0.25;
                                    LEVEL = 20;
                                    WriteCircle(dX[0], rYYT + 0.09, 0.128);
                                    
                                    dX[0] = dX[0] - 0.03;
                                    rYYT = rYYT - 0.23;
                                    LEVEL = 19;
                                    int iCircLabel = iCircNum + 1;
                                    if (iCircLabel == 1)
                                    {
                                        WriteInteger(dX[0] + 0.03, rYYT + 0.192, 0.128, iCircLabel, 0.0);
                                    }
                                    else if (iCircLabel == 10 || iCircLabel > 11)
                                    {
                                        WriteInteger(dX[0] - 0.03, rYYT + 0.192, 0.128, iCircLabel, 0.0);
                                    }
                                    else
                                    {
                                        WriteInteger(dX[0] - 0.01, rYYT + 0.192, 0.128, iCircLabel, 0.0);
                                    }
                                        // Dividers go at 1 to 8, with values 0 to 7 one per
                                        // column. Each value is right-justified 0.93 past its
                                        // divider, or 0.89 when its formatted text ends in "1".
                                        // Value 0, the elevation, is tested with two decimals but
                                        // shown with one.
                                        dX[0] = rXXT + 1.0;
                                        for (int iDCtr = 0; iDCtr < 8; iDCtr++)
                                        {
                                            LEVEL = 17;
                                            Move(dX[0], rYYT);
                                            WriteSolidLine(dX[0], rYYT + 0.3);

                                            LEVEL = 19;
                                            if (iDCtr == 0)
                                            {
                                                string strRecordTest = string.Format("{0:F2}", rValues[iDCtr]);
                                                if (strRecordTest.EndsWith("1"))
                                                {
                                                    WriteRightJustifiedNumber(dX[0] + 0.89, rYYT + 0.192, 0.13, rValues[iDCtr], 0.0, 1);
                                                }
                                                else
                                                {
                                                    WriteRightJustifiedNumber(dX[0] + 0.93, rYYT + 0.192, 0.13, rValues[iDCtr], 0.0, 1);
                                                }
                                            }
                                            else
                                            {
                                                string strRecordTest = string.Format("{0:F0}", rValues[iDCtr]);
                                                if (strRecordTest.EndsWith("1"))
                                                {
                                                    WriteRightJustifiedNumber(dX[0] + 0.89, rYYT + 0.192, 0.13, rValues[iDCtr], 0.0, -1);
                                                }
                                                else
                                                {
                                                    WriteRightJustifiedNumber(dX[0] + 0.93, rYYT + 0.192, 0.13, rValues[iDCtr], 0.0, -1);
                                                }
                                            }
                                        dX[0] = dX[0] + 1.0;
                                    }
                                    // Dividers at 9 and 10, with the factor of safety between
                                    // them, left-justified at two decimals.
                                    LEVEL = 17;
                                    Move(rXXT + 9.0, rYYT + 0.36);
                                    WriteSolidLine(rXXT + 9.0, rYYT);

                                    LEVEL = 19;
                                    WriteNumber(rXXT + 9.31, rYYT + 0.192, 0.13, rValues[8], 0.0, 2);
                                    LEVEL = 17;
                                    Move(rXXT + 10, rYYT + 0.36);
                                    WriteSolidLine(rXXT + 10.0, rYYT);
                                    // When the last expected row is drawn, the queued divider at
                                    // 10 is continued back to the left edge as the table's bottom
                                    // line.
                                    iDataRows = iDataRows - 1;
                                    
                                    if (iDataRows <= 0)
                                    {

                                        WriteSolidLine(rXXT, rYYT);
                                    }
                                }
                                break;

                            }

                        
                        // Consumes a run of consecutive WedgesAndCircles records as one polyline
                        // on LEVEL 8, starting with a Move to the first point. Every point with Y
                        // below 9999 is drawn, and the first Y of 9999 or more ends the run. A
                        // leader rises 0.2 from the last point, and the circle below it is
                        // labelled with either the next wedge letter or the next circle number.
                        case DataFileParser.DrawingOperation.WedgesAndCircles:
                            {
                               
                                int iFirstRecord = iCtr;
                                double rX3 = 0.0;
                                double rY3 = 0.0;
                                int iTestZero = 0;
                                // iCtr is advanced past each fully drawn record, and
                                // g_iCurrentRecord follows it so the XData of later points names
                                // the right record.
                                while (DataFileParser.DrawingOperation.WedgesAndCircles == GetRecordType(alRecords, iCtr))
                                {
                                    
                                    GetArraysFromRecord(alRecords, iCtr, ref dX, ref dY, ref iPen, 4);
                                    LEVEL = 8;
                                    if (iFirstRecord == iCtr)
                                    {
                                        Move(dX[0], dY[0]);
                                    }

                                    bool bEndOfLine = false;
                                    for (int iCtx = 0; iCtx < 4; iCtx++)
                                    {
                                        // Holds the pen of the last triplet examined, including
                                        // the one whose Y ended the run; this value alone decides
                                        // the label below.
                                        iTestZero = iPen[iCtx];
                                        if (dY[iCtx] < 9999)
                                        {
                                            WriteSolidLine(dX[iCtx], dY[iCtx]);
                                            rX3 = dX[iCtx];
                                            rY3 = dY[iCtx];
                                        }
                                        else
                                        {
                                            bEndOfLine = true;
                                            break;
                                        }
                                    }
                                    if (bEndOfLine)
                                    {
                                        break;
                                    }
                                    iCtr = iCtr + 1;
                                    g_iCurrentRecord = iCtr;
                                }
                                WriteSolidLine(rX3, rY3 + 0.2);
                                LEVEL = 9;

                                WriteCircle(rX3, rY3 - 0.01, 0.128);
                                // A pen of 1 or less starts a new wedge: the letter advances and
                                // the circle count resets to 0. Otherwise the circle count
                                // advances, so the third circle after a letter is labelled 3.
                                if (iTestZero <= 1)
                                {
                                    iLetNum = iLetNum + 1;
                                    iCircNum = 0;
                                    LEVEL = 2;
                                    iLetNum = Math.Min(iLetNum, g_sArrayLetters.Length - 1); 
                                    WriteText(rX3 - 0.0425, rY3 - 0.14, 0.128, g_sArrayLetters[iLetNum], 0, false);
                                }
                                else
                                {
                                    iCircNum = iCircNum + 1;
                                    LEVEL = 3;
                                    if (iCircNum == 1)
                                    {
                                        WriteInteger(rX3 - 0.0075, rY3 - 0.14, 0.128, iCircNum, 0);
                                    }
                                    else if (iCircNum == 10 || iCircNum > 11)
                                    {
                                        WriteInteger(rX3 - 0.0575, rY3 - 0.14, 0.128, iCircNum, 0);
                                    }
                                    else
                                    {
                                        WriteInteger(rX3 - 0.0375, rY3 - 0.14, 0.128, iCircNum, 0);
                                    }
                                }
                                break;
                            }


                        
                        
                        // Draws a 0.3 vertical tick above the point with "VERT" and the boring
                        // number from the first pen, then the property tags from the records that
                        // follow.
                        case DataFileParser.DrawingOperation.BoringLogLocationAndPlotVertical:
                            {
                               
                                GetArraysFromRecord(alRecords, iCtr, ref dX, ref dY, ref iPen, 4);
                                
                                Move(dX[0], dY[0] + 0.1);
                                WriteSolidLine(dX[0], dY[0] + 0.4);
                                WriteText(dX[0] - 0.3, dY[0] + 0.45, 0.1, "VERT", 0, false);
                                WriteInteger(dX[0] + 0.21, dY[0] + 0.45, 0.1, iPen[0], 0);

                                // SoilPropertiesBox stops at the first record that is not a
                                // property record; the main loop visits those records again, and
                                // they match no case.
                                SoilPropertiesBox(alRecords, iCtr + 1);
                                 
                                break;
                            }

                        
                        case DataFileParser.DrawingOperation.StandardNotes:
                            {
                                GetArraysFromRecord(alRecords, iCtr, ref dX, ref dY, ref iPen, 4);
                                Notes(dX[0], dY[0], 3);
                                break;
                            }
                        
                        case DataFileParser.DrawingOperation.GeneralNotes:
                            {
                                GetArraysFromRecord(alRecords, iCtr, ref dX, ref dY, ref iPen, 4);
                                Notes(dX[0], dY[0], 5);
                                break;
                            }
                        
                        // The sign comes from the first pen and is reversed when iDisplayUnits is
                        // 0, the same flag that reverses the horizontal labels.
                        case DataFileParser.DrawingOperation.CrossOverPoints:
                            {
                                 GetArraysFromRecord(alRecords, iCtr, ref dX, ref dY, ref iPen, 4);
                                double dSIGN = (double)iPen[0];
                                if (iDisplayUnits == 0)
                                    dSIGN = dSIGN * -1.0;
                                CrossOver(dX[0], dY[0], dSIGN);
                                break;
                            }
                        
                        case DataFileParser.DrawingOperation.Arrowheads:
                            {
                               
                                GetArraysFromRecord(alRecords, iCtr, ref dX, ref dY, ref iPen, 4);
                                
                                // Triplets 0 and 1 are the segment ends with their pens, and dX[2]
                                // is the arrowhead size.
                                ArrowHeads(dX, dY, iPen);
                                break;
                            }
                        
                        case DataFileParser.DrawingOperation.SoilPropertiesTable:
                            {
                                // Columns 3 and 4 place the table, column 5 is the row count and
                                // column 8 the number of borings; the row records start right
                                // after this record.
                                double dX5 = GetDoubleFromRecord(alRecords, iCtr, 3);

                                double dY5 = GetDoubleFromRecord(alRecords, iCtr, 4);
                                
                                SoilClassification(dX5, dY5, GetIntegerFromRecord(alRecords, iCtr, 5), GetIntegerFromRecord(alRecords, iCtr, 8), alRecords, iCtr + 1);
                                break;
                            }
                    }
                    
                }
                // The last queued line is written before the save.
                BuildLineFromList();
                // Saves as a V8 file at sOutputDGNFile, overwriting any existing file.
                controlDgn.SaveAs(sOutputDGNFile, true, MsdDesignFileFormat.msdDesignFileFormatV8);


                Program.UpdateOutput(string.Format("Wrote file {0}", sOutputDGNFile));
                Program.MSApp.DetachCellLibrary();
                Program.UpdateOutput(string.Format("Processing time {0:F0} seconds", (System.DateTime.Now - dtStartTime).TotalSeconds));

                // The temporary copy is reopened and closed right away, before the output file's
                // times are set to now.
                controlDgn = Program.MSApp.OpenDesignFile(strOutputFile, false, MsdV7Action.msdV7ActionAskUser);
                controlDgn.Close();
                controlDgn = null;
                File.SetLastWriteTime(sOutputDGNFile, System.DateTime.Now);
                File.SetLastAccessTime(sOutputDGNFile, System.DateTime.Now);
                File.SetCreationTime(sOutputDGNFile, System.DateTime.Now);
            } 
            catch (Exception ex)
            {
                // Only the message is reported here; the drawing helpers also print the stack
                // trace.
                Program.UpdateOutput("Error: " + ex.Message);
            }
        }


        #endregion
    }
}
