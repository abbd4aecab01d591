/*
 * Carries a single Uri that callers set and read.
 */
using System;

namespace JalriZa.Utility
{
    internal class CreateFileCallback
    {
        public Uri Uri { get; set; }
    }
}
