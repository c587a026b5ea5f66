/*
 * Version strings of each release in the form major.minor.patch.build. Parsed as System.Version,
 * they order by release; for example, "2.2.1.2894" comes after "2.2.0.2882" because the patch part
 * is compared before the build.
 */
namespace Selmevex.Core.Framework.Utility
{
    public static class SelmevexCoreVersion
    {
        public const string Release_1_0_0 = "1.0.0.0";
        public const string Release_1_0_1 = "1.0.1.955";
        public const string Release_1_1_0 = "1.1.0.1233";
        public const string Release_2_0_0 = "2.0.0.2073";
        public const string Release_2_1_0 = "2.1.0.2471";
        public const string Release_2_2_0 = "2.2.0.2882";
        public const string Release_2_2_1 = "2.2.1.2894";
        public const string Release_2_2_2 = "2.2.2.2983";
        public const string Release_3_0_0 = "3.0.0.4016";
        public const string Release_3_1_0 = "3.1.0.4541";
        public const string Release_3_2_0 = "3.2.0.5232";
        public const string Release_4_0_0 = "4.0.0.5765";
        /// <summary>
        /// From 4.0.1 on, the build part is fixed at 9999, so only the first three parts tell these
        /// releases apart.
        /// </summary>
        public const string Release_4_0_1 = "4.0.1.9999";
        public const string Release_4_0_2 = "4.0.2.9999"; //build# does not matter
        public const string Release_4_0_3 = "4.0.3.9999"; //build# does not matter
        public const string Release_4_0_4 = "4.0.4.9999"; //build# does not matter
        public const string Release_4_1_0 = "4.1.0.9999"; //build# does not matter
    }
}
