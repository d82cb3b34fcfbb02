// Stand-in for DynamoCore: the attribute that puts a node in a category of Dynamo's library.
using System;

namespace Dynamo.Graph.Nodes
{
    public class NodeCategoryAttribute : Attribute
    {
        public NodeCategoryAttribute(string category) { ElementCategory = category; }

        public string ElementCategory { get; }
    }
}
