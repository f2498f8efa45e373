/*
 * Looks up a lane widening value by travel lane width and alignment radius from WideningTable.xml,
 * which sits beside the assembly. The tables are static, so every instance shares the last loaded
 * data, and initTableFromXmlFile reloads it only when the file's write time changes. An instance
 * holds one query given through set. getWideningWidth takes the first listed width and then the
 * first listed radius that cover the query, and scales the stored widening.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Xml.Linq;

namespace C3DCzechSubassembly
{
    class wideningTable
    {
        private double m_dTravelLaneWidth;
        private double m_dAlignmentRadius;
        private double m_dCurrentWideningScale;

        public static DateTime ConfigFileLastWriteTimeUtc;
        public static List<double> m_definedLaneWidthArray;
        public static SortedList<int, List<double>> m_definedRadiusArrayMap;
        /// <summary>
        /// The outer key is the 1-based position of a LaneWidth element. The inner key is that
        /// position times 1000 plus the 1-based position of the Radius element, so the second width
        /// and third radius give 2003.
        /// </summary>
        public static SortedList<int, SortedList<int, double>> m_definedWideningMap;

        public void set(double dTravelLaneWidth, double dAlignmentRadius, double dCurrentWideningScale)
        {
            this.m_dTravelLaneWidth = dTravelLaneWidth;
            this.m_dAlignmentRadius = dAlignmentRadius;
            this.m_dCurrentWideningScale = dCurrentWideningScale;
        }

        private bool travelLaneWidthLess(double dDefinedWidth)
        {
            // True when the defined value is at least the current one, allowing 1E-5 below it for
            // rounding.
            if (dDefinedWidth + 1E-5 > this.m_dTravelLaneWidth)
                return true;
            else
                return false;
        }

        private bool radiusLess(double dDefinedRadius)
        {
            if (dDefinedRadius + 1E-5 > this.m_dAlignmentRadius)
                return true;
            else
                return false;
        }

        /// <summary>
        /// ConfigFileLastWriteTimeUtc is left as is, so a later initTableFromXmlFile on an
        /// unchanged file returns true and leaves these tables empty.
        /// </summary>
        public void initWideningTable()
        {
            //---defines-----------------------------------------------------------------------
            m_definedLaneWidthArray = new List<double>();
            m_definedRadiusArrayMap = new SortedList<int, List<double>>();
            m_definedWideningMap = new SortedList<int, SortedList<int, double>>();
        }

        /// <summary>
        /// Returns true without reading when the file is unchanged since it was last loaded.
        /// Returns false when parsing throws; the tables were already reset by then, so they keep
        /// whatever was added before the failure, and the next call reads the file again.
        /// </summary>
        public bool initTableFromXmlFile()
        {
            // The CodeBase is a file URI; its local path gives the folder on Windows and elsewhere.
            string wideningTableXmlFilePath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
            wideningTableXmlFilePath += "\\WideningTable.xml";

            // The stored time starts as the default DateTime, so the first call normally reads the
            // file.
            if (File.GetLastWriteTimeUtc(wideningTableXmlFilePath).Equals(ConfigFileLastWriteTimeUtc))
            {
                return true;
            }
            else
            {
                ConfigFileLastWriteTimeUtc = File.GetLastWriteTimeUtc(wideningTableXmlFilePath);

                //---defines-----------------------------------------------------------------------
                m_definedLaneWidthArray = new List<double>();
                m_definedRadiusArrayMap = new SortedList<int, List<double>>();
                m_definedWideningMap = new SortedList<int, SortedList<int, double>>();

                try
                {
                    XElement srcTree = XElement.Load(wideningTableXmlFilePath);

                    IEnumerable<XElement> laneWidthDataElements = srcTree.Descendants("LaneWidth");

                    int nKey1 = 0;
                    int nKey2 = 0;
                    foreach (var widthElement in laneWidthDataElements)
                    {
                        ++nKey1;
                        // The first attribute of each LaneWidth is the width, parsed with the
                        // current culture's number format. Each Radius below it gives the radius
                        // in its first attribute and the widening in a Widening child element.
                        double travelLaneWidthDefinedItem = double.Parse(widthElement.FirstAttribute.Value);

                        m_definedLaneWidthArray.Add(travelLaneWidthDefinedItem);

                        List<double> radiusArray = new List<double>();  //radius list
                        SortedList<int, double> wideningMap = new SortedList<int, double>();  //widening value list

                        IEnumerable<XElement> radiusElements = widthElement.Descendants("Radius");
                        nKey2 = 0;
                        foreach (XElement oElem in radiusElements)
                        {
                            ++nKey2;
                            double alignmentRadiusDefinedItem = Double.Parse(oElem.FirstAttribute.Value);

                            radiusArray.Add(alignmentRadiusDefinedItem);
                            double wideningDefinedItem = Double.Parse(oElem.Element("Widening").Value);

                            wideningMap.Add(nKey1 * 1000 + nKey2, wideningDefinedItem);
                        }

                        m_definedRadiusArrayMap.Add(nKey1, radiusArray);

                        m_definedWideningMap.Add(nKey1, wideningMap);
                    }
                }
                catch (Exception)
                {
                    ConfigFileLastWriteTimeUtc = default(DateTime);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// One of the init methods must run first, because the static lists are null until then.
        /// Widths and radii are searched in file order, so listing both ascending makes each pick
        /// the smallest covering entry. Example: widths 3.0, 3.5 and 3.75 with a 3.25 lane select
        /// the second width, key 2. A width or radius beyond the largest listed returns 0.
        /// </summary>
        public double getWideningWidth()
        {
            int innerLaneWidthCount = m_definedLaneWidthArray.FindIndex(0, travelLaneWidthLess);
            if (innerLaneWidthCount < 0)
                return 0.0;

            innerLaneWidthCount += 1;  // radius array address base index = 1

            int radiusCount = m_definedRadiusArrayMap[innerLaneWidthCount].FindIndex(0, radiusLess);
            if (radiusCount < 0)
                return 0.0;

            radiusCount += 1;  // widening get out of widening map

            // Combines the two 1-based positions into the widening key, then multiplies the stored
            // value by the scale given to set.
            if (m_definedWideningMap[innerLaneWidthCount].ContainsKey(innerLaneWidthCount * 1000 + radiusCount))
                return m_definedWideningMap[innerLaneWidthCount][innerLaneWidthCount * 1000 + radiusCount] * this.m_dCurrentWideningScale;
            else
                return 0.0;
        }

    }
}
