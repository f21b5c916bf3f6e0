using System;
using SlimDX.Direct3D9;

namespace Sollano.Framework.Core
{
    /// <summary>
    /// Marks a field of a vertex struct as one element of its vertex declaration.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class VertexElementAttribute : Attribute
    {
        public VertexElementAttribute(DeclarationType type, DeclarationUsage usage)
        {
            Type = type;
            Usage = usage;
        }

        public DeclarationType Type { get; private set; }

        public DeclarationUsage Usage { get; private set; }
    }
}
