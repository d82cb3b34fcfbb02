// Stand-in for DynamoServices: the attributes Dynamo reads off a zero-touch library when it loads
// it. They keep their arguments; Dynamo, the host, is what acts on them.
using System;

namespace Autodesk.DesignScript.Runtime
{
    public class MultiReturnAttribute : Attribute
    {
        public MultiReturnAttribute(params string[] returnKeys) { ReturnKeys = returnKeys; }

        public string[] ReturnKeys { get; }
    }

    public class SupressImportIntoVMAttribute : Attribute { }

    public class IsVisibleInDynamoLibraryAttribute : Attribute
    {
        public IsVisibleInDynamoLibraryAttribute(bool visible) { Visible = visible; }

        public bool Visible { get; }
    }
}

namespace DynamoServices
{
    public class RegisterForTraceAttribute : Attribute { }
}
