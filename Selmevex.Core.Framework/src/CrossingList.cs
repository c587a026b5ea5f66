/*
 * Collects crossing values in insertion order, keeping duplicates. Each getter returns a newly
 * sorted array and leaves the stored list unsorted.
 */
namespace Selmevex.Core.Framework
{
    using System.Collections.Generic;
    using System.Linq;

    public class CrossingList
    {
        public void AddCrossing(double crossing)
        {
            this.crossingList.Add(crossing);
        }
        public double[] GetAscendingCrossingArray()
        {
            return this.crossingList.OrderBy(i => i).ToArray();
        }

        public double[] GetDescendingCrossingArray()
        {
            return this.crossingList.OrderByDescending(i => i).ToArray();
        }

        public List<double> crossingList = new System.Collections.Generic.List<double>();
    }
}
