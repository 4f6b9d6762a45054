/*
 * Declares shared values: string codes from UPTAG to 100THOUSAND, then int status codes that fit
 * the StatusCode field of BaseModel.
 */
namespace VellaVex
{
    public class StaticValues
    {
        /// <summary>
        /// These are public static fields, not const or readonly, so a read returns whatever value
        /// was last assigned anywhere in the program.
        /// </summary>
        public static string UploadTaggedPhoto = "UPTAG";
        public static string OneMile = "1MILE";
        public static string FiveK = "5K";
        public static string FiveMile = "5MILE";
        public static string TenK = "10K";
        public static string TenMile = "10MILE";
        public static string FifteenK = "15K";
        public static string HalfMarathon = "HALFMRTHN";
        public static string FullMarathon = "FULLMRTHN";
        public static string UltraMarathon = "ULTRAMRTHN";
        public static string International = "INTERNTNL";
        public static string PersonalRecords = "PERSREC";
        public static string Invite = "INVITE";

        public static string FiveThousand = "5THOUSAND";
        public static string TenThousand = "10THOUSAND";
        public static string TwentyFiveThousand = "25THOUSAND";
        public static string FiftyThousand = "50THOUSAND";
        public static string OneHundredThousand = "100THOUSAND";
    
        /// <summary>
        /// Unknown is -1, outside the 200 to 500 range of the other four codes, so it cannot be
        /// mistaken for any of them.
        /// </summary>
        public static int Unknown = -1;
        public static int Success = 200;
        public static int DailyLimitExceeded = 300;
        public static int NotFound = 400;
        public static int Failure = 500;
    }
}
