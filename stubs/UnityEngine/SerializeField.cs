// Stand-in for Unity's SerializeField: marks a non-public field that Instantiate copies.
using System;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute
{
}
