/*
 * Tests ShadowbaneAssembler against a small JSON dump that each test writes into a fresh temporary
 * directory, which the constructor makes the working directory because the dump and the Resources
 * folder are read relative to it. The constructor always writes mesh 1, and WriteRenders adds a
 * three-render hierarchy that the builder tests share. Write, Render and Obj build the files, and
 * each test checks what the builders produce or which defaults the readers keep for missing keys
 * and missing files. Dispose restores the previous directory and then deletes the temporary one.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// ARCANE_DUMP is static and Resources reads the working directory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit makes a new instance for each test, so every test gets its own root and its own copy of
/// mesh 1, and Dispose runs after each test.
/// </summary>
public class AssemblerTests : IDisposable
{
    /// <summary>
    /// Restored in Dispose before root is deleted.
    /// </summary>
    private readonly string previous = Directory.GetCurrentDirectory();
    private readonly string root = Directory.CreateTempSubdirectory().FullName;

    public AssemblerTests()
    {
        // The default ARCANE_DUMP and Resources folder are relative to this one.
        Directory.SetCurrentDirectory(root);
        // Mesh 1 is a single triangle: three vertices, normals and uvs, with indices 0, 1, 2. Its
        // one extra-indices entry carries a reversed triangle [2, 1, 0] as its third element.
        Write("MESH/1", new
        {
            mesh_start_point = new[] { 0, 0, 0 },
            mesh_end_point = new[] { 1, 1, 0 },
            mesh_ref_point = new[] { 0, 0, 0 },
            mesh_distance = 1,
            mesh_vertices = new[] { new[] { 0, 0, 0 }, new[] { 1, 0, 0 }, new[] { 1, 1, 0 } },
            mesh_normals = new[] { new[] { 0, 0, 1 }, new[] { 0, 0, 1 }, new[] { 0, 0, 1 } },
            mesh_uv = new[] { new[] { 0, 0 }, new[] { 1, 0 }, new[] { 1, 1 } },
            mesh_indices = new[] { 0, 1, 2 },
            mesh_extra_indices = new[] { new object[] { 8, 9, new[] { 2, 1, 0 } } }
        });
    }

    public void Dispose()
    {
        // The working directory is moved out of root before root is deleted.
        Directory.SetCurrentDirectory(previous);
        Directory.Delete(root, true);
    }

    private static void Write(string name, object json)
    {
        // The name is appended directly, so "MESH/1" becomes ARCANE_DUMP followed by
        // "MESH/1.json".
        string path = ShadowbaneAssembler.ARCANE_DUMP + name + ".json";
        // File.WriteAllText does not create folders, so subfolders such as COBJECTS/STATIC are
        // made first.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, JToken.FromObject(json).ToString());
    }

    // A render of mesh 1 at loc; texture 0 writes one without a texture set.
    private static JObject Render(int[] loc, int[] children, int texture = 7, string transparent = "NONE") => JObject.FromObject(new
    {
        render_template = new { template_has_mesh = true, template_mesh = new { mesh_set = new[] { new { polymesh_id = 1 } } } },
        render_scale = new[] { 1, 1, 1 },
        render_has_loc = 1,
        render_loc = loc,
        render_children = children,
        render_has_texture_set = texture != 0,
        render_texture_set = new[] { new { texture_data = new { texture_id = texture, texture_transparent = transparent } } },
        render_collides = false
    });

    /// <summary>
    /// A minimal object record with unit scale that points at one render id.
    /// </summary>
    private static object Obj(string name, int render) => new { obj_name = name, obj_scale = new[] { 1, 1, 1 }, obj_render_object = render, obj_icon = 0, static_collision_detect = true };

    // Render 1 at (1,0,0) with a textured child 2 at (0,2,0) and a texture-less child 3.
    private static void WriteRenders()
    {
        // The ALPHA transparency on render 1 is what the static test expects to give the leaves
        // shader.
        Write("RENDER/1", Render(new[] { 1, 0, 0 }, new[] { 2, 3 }, 7, "ALPHA"));
        Write("RENDER/2", Render(new[] { 0, 2, 0 }, new int[0]));
        // Texture 0 makes render_has_texture_set false, and the builders are expected to drop this
        // render.
        Write("RENDER/3", Render(new[] { 0, 0, 5 }, new int[0], 0));
    }

    [Fact]
    public void CreateStaticBuildsTheMainMeshAndOneLevelOfTexturedChildren()
    {
        WriteRenders();
        Write("COBJECTS/STATIC/10", Obj("Tree", 1));
        // Bare points at render 3, which has no texture set, so building it is expected to give
        // null.
        Write("COBJECTS/STATIC/12", Obj("Bare", 3));

        GameObject tree = ShadowbaneAssembler.CreateStatic("10");

        Assert.Equal("Tree", tree.name);
        // The root takes render 1's location, (1, 0, 0).
        Assert.Equal(new Vector3(1, 0, 0), tree.transform.position);
        Assert.Equal(new[] { 0, 1, 2 }, tree.GetComponent<MeshFilter>().mesh.triangles);
        Assert.Equal("Nature/Tree Creator Leaves", tree.GetComponent<MeshRenderer>().materials[0].shader.name);
        Assert.Null(tree.GetComponent<MeshCollider>());
        // Only child 2 is kept, because child 3 has no texture set.
        Assert.Equal(1, tree.transform.childCount);
        Transform child = tree.transform.GetChild(0);
        Assert.Equal("2", child.gameObject.name);
        // The child's position adds its own location to its parent's: (1,0,0) + (0,2,0) = (1,2,0).
        Assert.Equal(new Vector3(1, 2, 0), child.position);
        Assert.Equal(3, child.gameObject.GetComponent<MeshFilter>().mesh.vertices.Length);
        Assert.Null(child.gameObject.GetComponent<MeshCollider>());
        // No file exists for id 11, so the result is null.
        Assert.Null(ShadowbaneAssembler.CreateStatic("11"));
        Assert.Null(ShadowbaneAssembler.CreateStatic("12"));
    }

    [Fact]
    public void CreateStructureBuildsOneCollidingChildPerTexturedLevel()
    {
        WriteRenders();
        // The levels are 1, 3 and 2. Level 3 names the untextured render 3 and is skipped, leaving
        // children "1" and "2" in level order.
        Write("COBJECTS/STRUCTURE/20", new { obj_name = "Tower", obj_scale = new[] { 1, 1, 1 }, obj_render_object = 1, obj_icon = 0, structure_levels = new[] { new { level_value = 1 }, new { level_value = 3 }, new { level_value = 2 } } });
        // The same id also exists under STRUCTURE, and the test expects "Tower" from there, not
        // "Hidden".
        Write("COBJECTS/ASSETSTRUCTURE/20", new { obj_name = "Hidden", obj_scale = new[] { 1, 1, 1 }, obj_render_object = 1, obj_icon = 0, structure_levels = new object[0] });
        // Id 21 exists only under ASSETSTRUCTURE, and CreateStructure is expected to find it
        // there.
        Write("COBJECTS/ASSETSTRUCTURE/21", new { obj_name = "Asset", obj_scale = new[] { 1, 1, 1 }, obj_render_object = 1, obj_icon = 0, structure_levels = new[] { new { level_value = 2 } } });

        GameObject tower = ShadowbaneAssembler.CreateStructure("20");

        Assert.Equal("Tower", tower.name);
        Assert.Equal(2, tower.transform.childCount);
        Transform first = tower.transform.GetChild(0), second = tower.transform.GetChild(1);
        Assert.Equal(new[] { "1", "2" }, new[] { first.gameObject.name, second.gameObject.name });
        // Level 2 sits at render 2's own location, (0, 2, 0), not offset by the root at (1, 0, 0).
        Assert.Equal(new Vector3(0, 2, 0), second.position);
        // Every level part and the nested child of level 1 must carry a convex collider whose
        // sharedMesh is the same object as its filter's mesh.
        foreach (Transform part in new[] { first, second, first.GetChild(0) })
        {
            MeshCollider collider = part.gameObject.GetComponent<MeshCollider>();
            Assert.True(collider.convex);
            Assert.Same(part.gameObject.GetComponent<MeshFilter>().mesh, collider.sharedMesh);
        }
        Assert.Equal(1, first.childCount);
        Assert.Equal("Asset", ShadowbaneAssembler.CreateStructure("21").name);
        // Id 22 exists under neither folder.
        Assert.Null(ShadowbaneAssembler.CreateStructure("22"));
    }

    [Fact]
    public void CreateItemBuildsFromItemAndGivesNullWhenItsMeshIsMissing()
    {
        WriteRenders();
        JObject meshless = Render(new[] { 0, 0, 0 }, new int[0]);
        // With no mesh in its template, render 4 makes item 31 give null.
        meshless["render_template"]["template_has_mesh"] = false;
        Write("RENDER/4", meshless);
        Write("COBJECTS/ITEM/30", Obj("Shield", 1));
        Write("COBJECTS/ITEM/31", Obj("Ghost", 4));

        GameObject shield = ShadowbaneAssembler.CreateItem("30");

        Assert.Equal("Shield", shield.name);
        Assert.Equal(3, shield.GetComponent<MeshFilter>().mesh.vertices.Length);
        Assert.Equal(1, shield.transform.childCount);
        Assert.Null(ShadowbaneAssembler.CreateItem("31"));
    }

    [Fact]
    public void GetRuneJsonReadsTheRuneAndGivesNullListsWhenMissing()
    {
        // Body parts are written as objects but are expected to be read back as their
        // body_part_render ids only.
        Write("COBJECTS/RUNE/40", new { obj_name = "Elf", rune_type = "RACE", rune_sub_type = "NONE", rune_skeleton = 5, rune_body_parts = new[] { new { body_part_render = 11 }, new { body_part_render = 12 } }, rune_hair = new[] { 13 }, rune_beard = new[] { 14, 15 } });

        ShadowbaneAssembler.RuneFile rune = ShadowbaneAssembler.GetRuneJson("40");

        Assert.Equal(new object[] { "Elf", "RACE", "NONE", 5 }, new object[] { rune.obj_name, rune.rune_type, rune.rune_sub_type, rune.rune_skeleton });
        Assert.Equal(new[] { 11, 12 }, rune.rune_body_parts);
        Assert.Equal(new[] { 13 }, rune.rune_hair);
        Assert.Equal(new[] { 14, 15 }, rune.rune_beard);
        // A missing rune file still gives a record, whose lists are null.
        ShadowbaneAssembler.RuneFile missing = ShadowbaneAssembler.GetRuneJson("41");
        Assert.Null(missing.rune_body_parts);
        Assert.Null(missing.rune_hair);
        Assert.Null(missing.rune_beard);
    }

    [Fact]
    public void GetMaterialPicksTheShaderByTransparencyAndLoadsTheTexture()
    {
        Directory.CreateDirectory("Assets/Resources/TEXTURE");
        // An empty file is enough, since loading only checks that a file named 7 with some
        // extension exists.
        File.WriteAllBytes("Assets/Resources/TEXTURE/7.png", new byte[0]);

        Material alpha = ShadowbaneAssembler.GetMaterial(7, "ALPHA");

        Assert.Equal("Nature/Tree Creator Leaves", alpha.shader.name);
        Assert.Equal("7", alpha.mainTexture.name);
        // A null transparency is expected to give Mobile/Diffuse, and with no file for texture 8
        // there is no main texture.
        Material plain = ShadowbaneAssembler.GetMaterial(8, null);
        Assert.Equal("Mobile/Diffuse", plain.shader.name);
        Assert.Null(plain.mainTexture);
    }

    [Fact]
    public void GetRenderJsonKeepsTheStatedDefaults()
    {
        JObject unplaced = Render(new[] { 5, 5, 5 }, new int[0]);
        unplaced["render_has_loc"] = 0;
        unplaced["render_template"]["template_has_mesh"] = false;
        // Parent is the JProperty, so removing it drops the key instead of leaving a null value.
        unplaced["render_texture_set"][0]["texture_data"]["texture_transparent"].Parent.Remove();
        Write("RENDER/5", unplaced);

        ShadowbaneAssembler.RenderFile render = ShadowbaneAssembler.GetRenderJson("5");

        // Render 5 names (5,5,5), but render_has_loc 0 gives a zero location. Without a mesh,
        // polymesh_id stays 0.
        Assert.Equal(Vector3.zero, render.render_loc);
        Assert.Equal(0, render.polymesh_id);
        Assert.True(render.render_has_texture_set);
        Assert.Equal(0, render.texture_id);
        Assert.Null(render.texture_transparent);
        // A missing render file gives no texture set and null children.
        ShadowbaneAssembler.RenderFile missing = ShadowbaneAssembler.GetRenderJson("6");
        Assert.False(missing.render_has_texture_set);
        Assert.Null(missing.render_children);
    }

    [Fact]
    public void MeshAndStaticReadersKeepTheirFieldRules()
    {
        // Assert.Single requires exactly one extra list, and it is expected to be the triangle [2,
        // 1, 0].
        Assert.Equal(new[] { 2, 1, 0 }, Assert.Single(ShadowbaneAssembler.GetMeshJson("1").mesh_extra_indices));
        Assert.Null(ShadowbaneAssembler.GetMeshJson("2").mesh_vertices);
        // For a missing static file, fileId is expected to be 0.
        Assert.Equal(0, ShadowbaneAssembler.GetStaticJson("50").fileId);
        Write("COBJECTS/STATIC/1e3", Obj("Odd", 1));
        // The file for "1e3" exists, yet reading it is expected to throw FormatException, so the
        // id itself is rejected as a number.
        Assert.Throws<FormatException>(() => ShadowbaneAssembler.GetStaticJson("1e3"));
    }
}
