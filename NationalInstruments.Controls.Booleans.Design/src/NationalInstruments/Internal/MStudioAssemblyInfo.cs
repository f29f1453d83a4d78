namespace NationalInstruments.Internal
{
    internal class MStudioAssemblyInfo
    {
        public const int MajorVersion = 19;
        public const int MinorVersion = 0;
        public const string MajorMinorVersion = "19.0";
        public static readonly System.DateTime StartDate = new System.DateTime(2018, 7, 31);
        public static readonly System.DateTime ExpireDate = new System.DateTime(2019, 7, 31);
    }    
}
