/*
 * Keeps one process-wide array of custom colors behind a static property. The holder instance is
 * created lazily under double-checked locking, and ClearInstance drops it so the next access
 * starts again with an empty array.
 */
using System.Drawing;

namespace Selmevex.Core.Framework.Utility
{
    public class CustomColorSingleton
    {
        /// <summary>
        /// Marked volatile so the unlocked first check in Instance never sees a half-built object.
        /// </summary>
        private static volatile CustomColorSingleton instance;
        /// <summary>
        /// Starts empty rather than null, so readers can enumerate it without a null check.
        /// </summary>
        private Color[] customColors = new Color[] { };
        private static readonly object syncRoot = new object();

        private CustomColorSingleton()
        {

        }

        private static CustomColorSingleton Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists; the inner check stops
                // two threads that both waited on the lock from each creating one.
                if(instance == null)
                {
                    lock(syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new CustomColorSingleton();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// The next read of CustomColors builds a new instance, so any previously stored colors are
        /// lost.
        /// </summary>
        public static void ClearInstance()
        {
            instance = null;
        }
        

        public static Color[] CustomColors
        {
            // Returns the stored array itself, so changing its elements changes the colors every
            // caller sees.
            get { return Instance.customColors; }
            set { Instance.customColors = value; }
        }
    }
}
