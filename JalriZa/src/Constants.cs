namespace JalriZa
{
    public static class Constants
    {
        /// <summary>
        /// FHIR field names and the identifier type code that marks a dependant's fiscal code.
        /// </summary>
        public static class fields
        {
            public const string type = "type";
            public const string coding = "coding";
            public const string code = "code";
            public const string JPUBBFISC = "JPUBBFISC";
        }
    }
}
