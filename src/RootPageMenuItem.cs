using System;

namespace TorbeRo
{
    public class RootPageMenuItem
    {
        public string Title { get; set; }

        // The page to open; it needs a public parameterless constructor.
        public Type TargetType { get; set; }
    }
}
