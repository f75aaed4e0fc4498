// Stand-in for Godot.Collections.Array: a list of Variants.
using System.Collections.Generic;

namespace Godot.Collections;

public sealed class Array : List<Variant>
{
}
