/*
 * Takes a snapshot of an alignment's superelevation cross slopes at one station and answers
 * per-side queries from it. The constructor tries to read all eight lane and shoulder slopes
 * (inside and outside, left and right). For each one it stores the value together with a flag that
 * records whether the read succeeded. The query methods pick the left or right pair by side and
 * hand back the slope only when it was read. Because the values are fixed at construction, each
 * new station needs a new instance.
 */
using System;

using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;



namespace C3DCzechSubassembly
{
    internal class SuperelevationHelper
    {
        /// <summary>
        /// Slope values stay 0 whenever their read failed, so check the matching has flag before
        /// trusting a 0.
        /// </summary>
        public double LeftInLane = 0;
        public double LeftOutLane = 0;
        public double LeftInShoulder = 0;
        public double LeftOutShoulder = 0;

        public double RightInLane = 0;
        public double RightOutLane = 0;
        public double RightInShoulder = 0;
        public double RightOutShoulder = 0;

        /// <summary>
        /// Each flag is true only if the matching GetCrossSlopeAtStation call returned without
        /// throwing.
        /// </summary>
        public bool hasLeftInLane = false;
        public bool hasLeftOutLane = false;
        public bool hasLeftInShoulder = false;
        public bool hasLeftOutShoulder = false;

        public bool hasRightInLane = false;
        public bool hasRightOutLane = false;
        public bool hasRightInShoulder = false;
        public bool hasRightOutShoulder = false;

        /// <summary>
        /// Reads the eight cross-slope types in a fixed order, each in its own try block. A failure
        /// on one segment type, for example a missing shoulder slope, marks only that type as
        /// unavailable and does not stop the remaining reads.
        /// </summary>
        public SuperelevationHelper(Autodesk.Civil.DatabaseServices.Alignment oAlignment, double dStation)
        {
            try
            {
                // A throw on this call skips the next line, so the flag is set only after a value
                // was actually stored.
                this.LeftInLane = oAlignment.GetCrossSlopeAtStation(dStation, SuperelevationCrossSegmentType.LeftInLaneCrossSlope, true);
                this.hasLeftInLane = true;
            }
            catch (Exception e) { this.hasLeftInLane = false;}
            try
            {
                this.LeftOutLane = oAlignment.GetCrossSlopeAtStation(dStation, SuperelevationCrossSegmentType.LeftOutLaneCrossSlope, true);
                this.hasLeftOutLane = true;
            }
            catch (Exception e) { this.hasLeftOutLane = false; }

            try
            {
                this.LeftInShoulder = oAlignment.GetCrossSlopeAtStation(dStation, SuperelevationCrossSegmentType.LeftInShoulderCrossSlope, true);
                this.hasLeftInShoulder = true;
            }
            catch (Exception e) { this.hasLeftInShoulder = false; }

            try
            {
                this.LeftOutShoulder = oAlignment.GetCrossSlopeAtStation(dStation, SuperelevationCrossSegmentType.LeftOutShoulderCrossSlope, true);
                this.hasLeftOutShoulder = true;
            }
            catch (Exception e) { this.hasLeftOutShoulder = false; }

            try
            {
                this.RightInLane = oAlignment.GetCrossSlopeAtStation(dStation, SuperelevationCrossSegmentType.RightInLaneCrossSlope, true);
                this.hasRightInLane = true;
            }
            catch (Exception e) { this.hasRightInLane = false; }

            try
            {
                this.RightOutLane = oAlignment.GetCrossSlopeAtStation(dStation, SuperelevationCrossSegmentType.RightOutLaneCrossSlope, true);
                this.hasRightOutLane = true;
            }
            catch (Exception e) { this.hasRightOutLane = false; }

            try
            {
                this.RightInShoulder = oAlignment.GetCrossSlopeAtStation(dStation, SuperelevationCrossSegmentType.RightInShoulderCrossSlope, true);
                this.hasRightInShoulder = true;
            }
            catch (Exception e) { this.hasRightInShoulder = false; }

            try
            {
                this.RightOutShoulder = oAlignment.GetCrossSlopeAtStation(dStation, SuperelevationCrossSegmentType.RightOutShoulderCrossSlope, true);
                this.hasRightOutShoulder = true;
            }
            catch (Exception e) { this.hasRightOutShoulder = false; }
        }

        /// <summary>
        /// Returns whether the inside lane slope on the given side is known. Any side other than
        /// Left uses the right values. When the slope is unknown, dSlope is left untouched, so the
        /// caller's prior or default value survives.
        /// </summary>
        public bool InLane(AlignmentSide side, ref double dSlope)
        {
            if (side == AlignmentSide.Left)
            {
                if (this.hasLeftInLane)
                    dSlope = this.LeftInLane;
                return this.hasLeftInLane;
            }
            else
            {
                if (this.hasRightInLane)
                    dSlope = this.RightInLane;
                return this.hasRightInLane;
            }
        }
        /// <summary>
        /// Same pattern as InLane for the outside lane: dSlope is written only when the flag for
        /// that side is true.
        /// </summary>
        public bool OutLane(AlignmentSide side, ref double dSlope)
        {
            if (side == AlignmentSide.Left)
            {
                if (this.hasLeftOutLane)
                    dSlope = this.LeftOutLane;
                return this.hasLeftOutLane;
            }
            else
            {
                if (this.hasRightOutLane)
                    dSlope = this.RightOutLane;
                return this.hasRightOutLane;
            }
        }
        /// <summary>
        /// Same pattern for the inside shoulder. A false return means the value was never read at
        /// this station, not that the slope is zero.
        /// </summary>
        public bool InShoulder(AlignmentSide side, ref double dSlope)
        {
            if (side == AlignmentSide.Left)
            {
                if (this.hasLeftInShoulder)
                    dSlope = this.LeftInShoulder;
                return this.hasLeftInShoulder;
            }
            else
            {
                if (this.hasRightInShoulder)
                    dSlope = this.RightInShoulder;
                return this.hasRightInShoulder;
            }
        }
        /// <summary>
        /// Same pattern for the outside shoulder. Any non-Left side reads the right-hand fields.
        /// </summary>
        public bool OutShoulder(AlignmentSide side, ref double dSlope)
        {
            if (side == AlignmentSide.Left)
            {
                if (this.hasLeftOutShoulder)
                    dSlope = this.LeftOutShoulder;
                return this.hasLeftOutShoulder;
            }
            else
            {
                if (this.hasRightOutShoulder)
                    dSlope = this.RightOutShoulder;
                return this.hasRightOutShoulder;
            }
        }

    }
}
