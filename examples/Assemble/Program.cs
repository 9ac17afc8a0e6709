// Plays the engine's and a calling script's part: runs one loader on the dump under the working
// directory (Assets/ARCANE_DUMP/, textures in Assets/Resources/) and prints what it built.
using System;
using UnityEngine;

// Exit codes: 2 for a bad argument count or unknown kind, 1 when the loader built nothing for the
// id, 0 after printing.
const string usage = "usage: Assemble <static|structure|item|rune> <id>";
if (args.Length != 2)
{
    Console.WriteLine(usage);
    return 2;
}
string kind = args[0], id = args[1];
if (kind == "rune")
{
    ShadowbaneAssembler.RuneFile rune = ShadowbaneAssembler.GetRuneJson(id);
    // A missing rune file gives null lists.
    if (rune.rune_body_parts == null)
    {
        return NothingBuilt();
    }
    // A rune builds no object, so it is printed straight from its record instead of walking a
    // hierarchy.
    Console.WriteLine($"{rune.obj_name} type {rune.rune_type} sub type {rune.rune_sub_type} skeleton {rune.rune_skeleton}");
    Console.WriteLine($"body parts [{string.Join(", ", rune.rune_body_parts)}] hair [{string.Join(", ", rune.rune_hair)}] beard [{string.Join(", ", rune.rune_beard)}]");
    return 0;
}
// Each loader takes the id string and returns the root object, or null. An unknown kind maps to
// null, so the check below prints the usage and exits with 2.
Func<string, GameObject> create = kind switch
{
    "static" => ShadowbaneAssembler.CreateStatic,
    "structure" => ShadowbaneAssembler.CreateStructure,
    "item" => ShadowbaneAssembler.CreateItem,
    _ => null
};
if (create == null)
{
    Console.WriteLine(usage);
    return 2;
}
GameObject built = create(id);
if (built == null)
{
    return NothingBuilt();
}
Print(built, 0);
return 0;

// Local function that reads kind and id from the enclosing top-level code.
int NothingBuilt()
{
    Console.WriteLine($"nothing built for {kind} {id}");
    return 1;
}

// Writes one line per object, indented two spaces per level of depth, then recurses into each
// child in transform order, so the printout mirrors the built hierarchy.
static void Print(GameObject go, int depth)
{
    string line = new string(' ', 2 * depth) + go.name + " position " + go.transform.position;
    MeshFilter filter = go.GetComponent<MeshFilter>();
    if (filter != null)
    {
        // The triangles array holds three indices per triangle, so 6 indices print as "triangles
        // 2".
        line += $" vertices {filter.mesh.vertices.Length} triangles {filter.mesh.triangles.Length / 3}";
    }
    MeshRenderer renderer = go.GetComponent<MeshRenderer>();
    if (renderer != null)
    {
        foreach (Material material in renderer.materials)
        {
            // Appends one shader and texture pair per material, printing "none" where no main
            // texture was loaded.
            line += $" shader {material.shader.name} texture {(material.mainTexture != null ? material.mainTexture.name : "none")}";
        }
    }
    MeshCollider collider = go.GetComponent<MeshCollider>();
    if (collider != null)
    {
        line += collider.convex ? " collider convex" : " collider";
    }
    Console.WriteLine(line);
    for (int i = 0; i < go.transform.childCount; i++)
    {
        Print(go.transform.GetChild(i).gameObject, depth + 1);
    }
}
