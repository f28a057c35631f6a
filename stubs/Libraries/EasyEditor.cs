// Stands in for the EasyEditor inspector attributes (Inspector, ReadOnly): markers only.
using System;

namespace EasyEditor
{
    public class InspectorAttribute : Attribute
    {
        public string group;
    }

    public class ReadOnlyAttribute : Attribute
    {
    }
}
