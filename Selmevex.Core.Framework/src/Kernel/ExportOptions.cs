/*
 * Mutable bag of export settings: four boolean flags, a kernel version number and two length units
 * that default to meters. Set copies another instance's values onto this one.
 */
using System;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Kernel
{
    [Serializable]
    public class ExportOptions
    {
        bool makeDisjointBodyManifold;
        bool dividePartsByDimension;
        bool concealNames;
        bool concealColors;

        private int psKernelVersionNumber;

        /// <summary>
        /// Stored in makeDisjointBodyManifold.
        /// </summary>
        public bool DivideDisconnectedParts
        {
            get { return makeDisjointBodyManifold; }
            set { makeDisjointBodyManifold = value; }
        }

        public bool DividePartsByDimension
        {
            get { return dividePartsByDimension; }
            set { dividePartsByDimension = value; }
        }

        public bool ConcealNames
        {
            get { return concealNames; }
            set { concealNames = value; }
        }

        public bool ConcealColors
        {
            get { return concealColors; }
            set { concealColors = value; }
        }

        /// <summary>
        /// Copies the four flags and both length units; PSKernelVersionNumber is not copied and
        /// keeps this instance's value. A null inOther throws NullReferenceException at the first
        /// assignment.
        /// </summary>
        public void Set(ExportOptions inOther)
        {
            concealColors = inOther.concealColors;
            concealNames = inOther.concealNames;
            makeDisjointBodyManifold = inOther.DivideDisconnectedParts;
            dividePartsByDimension = inOther.dividePartsByDimension;
            parasolidLengthUnit = inOther.parasolidLengthUnit;
            this.stepLengthUnit = inOther.stepLengthUnit;
        }

        #region SolidEdgePart

        public int PSKernelVersionNumber
        {
            get => psKernelVersionNumber;
            set => psKernelVersionNumber = value;
        }

        /// <summary>
        /// The two length units have no public accessor in this class, so Set is the only member
        /// here that changes them after construction.
        /// </summary>
        private ELengthUnit parasolidLengthUnit = ELengthUnit.Meter;

        private ELengthUnit stepLengthUnit = ELengthUnit.Meter;

        #endregion
    }
}
