/*
 * Builds Unity GameObjects at runtime from JSON records stored under a dump folder. Each static
 * Get*Json reader takes a numeric id as a string, loads one file from a subfolder, parses it into
 * a Newtonsoft JObject and copies selected fields into a plain data class, returning an empty
 * instance when the file is absent. The Create* methods chain these readers: an object record
 * names a render id, the render record names a polymesh id, a texture id and child render ids, and
 * the mesh record supplies the vertices, triangles, UVs and normals copied into a new Mesh.
 * GetMaterial turns the texture id and transparency flag into a Material. The only shared state is
 * the static path prefix, and nothing is cached, so every render and mesh is reread from disk on
 * each call.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using System.Linq;

class ShadowbaneAssembler : MonoBehaviour
{

    /// <summary>
    /// Root prefix for every reader; it ends with a slash because subfolder and id are appended
    /// directly, e.g. "Assets/ARCANE_DUMP/" + "MESH/" + "42" + ".json". Being relative, it is
    /// resolved against the process working directory.
    /// </summary>
    public static string ARCANE_DUMP = "Assets/ARCANE_DUMP/";

    public string fileName;

    /// <summary>
    /// Holds one render record as read by GetRenderJson. Fields keep their defaults when the
    /// record's flags say a part is absent: polymesh_id stays 0 without a mesh, render_loc stays
    /// Vector3.zero unless render_has_loc is 1, and the texture fields stay 0 and null without a
    /// texture set.
    /// </summary>
    public class RenderFile
    {
        public bool template_has_mesh;
        public int polymesh_id;
        public Vector3 render_scale;
        public Vector3 render_loc;
        /// <summary>
        /// Ids of further render records; the Create methods read each one and build it as a child
        /// placed relative to this render's location.
        /// </summary>
        public List<int> render_children;
        public bool render_has_texture_set;
        public int texture_id;
        public string texture_transparent;
        public bool render_collides;
        public string render_target_bone;
    }

    /// <summary>
    /// Geometry of one mesh record; mesh_indices is a flat list in which each run of three entries
    /// forms one triangle, the layout Mesh.triangles expects.
    /// </summary>
    public class MeshFile
    {
        public Vector3 mesh_start_point;
        public Vector3 mesh_end_point;
        public Vector3 mesh_ref_point;
        public float mesh_distance;
        public List<Vector3> mesh_vertices; //x, y, z
        public List<Vector3> mesh_normals; //normal x, y, z
        public List<Vector2> mesh_uv; //u, v
        public List<int> mesh_indices; //triangle indices
        /// <summary>
        /// Each inner list holds the integers found at position 2 of one raw entry; the other
        /// elements of that entry are not kept.
        /// </summary>
        public List<List<int>> mesh_extra_indices; //triangle indices amd uvs
    }
    /// <summary>
    /// Each entry in structure_levels is the level_value of one level, and CreateStructure uses it
    /// as a render id. asset_structure_template_id stays 0 when the record has no such key.
    /// </summary>
    public class StructureFile
    {
        public string obj_name;
        public Vector3 obj_scale;
        public int obj_render_object;
        public int obj_icon;
        public List<int> structure_levels;
        public int asset_structure_template_id;
    }
    /// <summary>
    /// fileId is parsed from the id string given to GetStaticJson and is 0 when the file was not
    /// found.
    /// </summary>
    public class StaticFile
    {
        public int fileId;
        public string obj_name;
        public Vector3 obj_scale;
        public int obj_render_object;
        public int obj_icon;
        public bool static_collision_detect;
    }
    public class ItemFile
    {
        public string obj_name;
        public Vector3 obj_scale;
        public int obj_render_object;
        public int obj_icon;
    }
    /// <summary>
    /// rune_body_parts keeps only the body_part_render value of each body part entry, while
    /// rune_hair and rune_beard are read as plain integer arrays.
    /// </summary>
    public class RuneFile
    {
        public string obj_name;
        public string rune_type;
        public string rune_sub_type;
        public int rune_skeleton;
        public List<int> rune_body_parts;
        public List<int> rune_hair;
        public List<int> rune_beard;
    }
    public class SkeletonFile
    {
    }
    /// <summary>
    /// Empty; all building is done through the static methods, so adding this component to a scene
    /// builds nothing by itself.
    /// </summary>
    public void Start()
    {

    }


    /// <summary>
    /// A missing file gives a RenderFile whose flags are false and whose render_children is null.
    /// Only the first mesh set and the first texture set are read. Required keys such as
    /// render_scale, render_children and render_collides are cast directly, so a record without
    /// them throws instead of returning defaults.
    /// </summary>
    public static RenderFile GetRenderJson(string fileID)
    {
        string path = ARCANE_DUMP + "RENDER/" + fileID + ".json";
        if (!File.Exists(path))
        {
            return new RenderFile();
        }
        RenderFile renderList = new RenderFile();
        using (StreamReader r = File.OpenText(path))
        {
            using (JsonTextReader reader = new JsonTextReader(r))
            {
                JObject o = (JObject)JToken.ReadFrom(reader);
                renderList.template_has_mesh = (bool)o["render_template"]["template_has_mesh"];
                if (renderList.template_has_mesh)
                {
                    // Only the polymesh of the first mesh_set entry is kept; any further entries
                    // are ignored.
                    renderList.polymesh_id = (int)o["render_template"]["template_mesh"]["mesh_set"][0]["polymesh_id"];
                }
                renderList.render_scale = new Vector3((float)o["render_scale"][0], (float)o["render_scale"][1], (float)o["render_scale"][2]);
                // This flag is compared as the integer 1, unlike the other flags, which are read
                // as booleans.
                if ((int)o["render_has_loc"] == 1)
                {
                    renderList.render_loc = new Vector3((float)o["render_loc"][0], (float)o["render_loc"][1], (float)o["render_loc"][2]);
                }
                JArray render_children = (JArray)o["render_children"];
                renderList.render_children = new List<int>();
                foreach (JToken renderChild in render_children)
                {
                    renderList.render_children.Add((int)renderChild);
                }
                renderList.render_has_texture_set = (bool)o["render_has_texture_set"];
                if (renderList.render_has_texture_set)
                {
                    // Both texture keys must be present. If either is missing, texture_id stays 0
                    // and texture_transparent null, so GetMaterial then loads "TEXTURE/0" and
                    // picks the non-alpha shader.
                    if (o["render_texture_set"][0]["texture_data"]["texture_id"] != null && o["render_texture_set"][0]["texture_data"]["texture_transparent"] != null)
                    {
                        renderList.texture_id = (int)o["render_texture_set"][0]["texture_data"]["texture_id"];
                        renderList.texture_transparent = (string)o["render_texture_set"][0]["texture_data"]["texture_transparent"];
                    }
                }
                renderList.render_collides = (bool)o["render_collides"];
                renderList.render_target_bone = (string)o["render_target_bone"];
            }
        }
        return renderList;
    }
    /// <summary>
    /// Reads a rune record from COBJECTS/RUNE; a missing file gives a RuneFile with null name and
    /// lists and rune_skeleton 0.
    /// </summary>
    public static RuneFile GetRuneJson(string fileID)
    {
        string path = ARCANE_DUMP + "COBJECTS/RUNE/" + fileID + ".json";
        if (!File.Exists(path))
        {
            return new RuneFile();
        }
        RuneFile runeList = new RuneFile();
        using (StreamReader r = File.OpenText(path))
        {
            using (JsonTextReader reader = new JsonTextReader(r))
            {
                JObject o = (JObject)JToken.ReadFrom(reader);
                //RUNE BASE INFO
                runeList.obj_name = (string)o["obj_name"];
                //RUNE INFO
                runeList.rune_type = (string)o["rune_type"];
                runeList.rune_sub_type = (string)o["rune_sub_type"];
                runeList.rune_skeleton = (int)o["rune_skeleton"];
                runeList.rune_body_parts = new List<int>();
                foreach (JToken r_bodypart in (JArray)o["rune_body_parts"])
                {
                    runeList.rune_body_parts.Add((int)r_bodypart["body_part_render"]);
                }
                // Logs the body part count to the Unity console on every successful read.
                Debug.Log("Body Parts Count: " + runeList.rune_body_parts.Count);
                runeList.rune_hair = new List<int>();
                foreach (JToken runehair in (JArray)o["rune_hair"])
                {
                    runeList.rune_hair.Add((int)runehair);
                }
                runeList.rune_beard = new List<int>();
                foreach (JToken runebeard in (JArray)o["rune_beard"])
                {
                    runeList.rune_beard.Add((int)runebeard);
                }
            }
        }
        return runeList;
    }

    /// <summary>
    /// A missing file gives a MeshFile whose lists are all null. For an existing file every list is
    /// rebuilt from its JSON array, keeping the order of the source, so the index values in
    /// mesh_indices keep pointing at the same vertices.
    /// </summary>
    public static MeshFile GetMeshJson(string fileID)
    {
        string path = ARCANE_DUMP + "MESH/" + fileID + ".json";
        if (!File.Exists(path))
        {
            return new MeshFile();
        }
        MeshFile meshList = new MeshFile();
        using (StreamReader r = File.OpenText(path))
        {
            using (JsonTextReader reader = new JsonTextReader(r))
            {
                JObject o = (JObject)JToken.ReadFrom(reader);
                JArray mesh_v = (JArray)o["mesh_vertices"];
                JArray mesh_i = (JArray)o["mesh_indices"];
                JArray mesh_e = (JArray)o["mesh_extra_indices"];
                JArray mesh_n = (JArray)o["mesh_normals"];
                JArray mesh_u = (JArray)o["mesh_uv"];

                //Set Mesh bounds
                meshList.mesh_start_point = new Vector3((float)o["mesh_start_point"][0], (float)o["mesh_start_point"][1], (float)o["mesh_start_point"][2]);
                meshList.mesh_end_point = new Vector3((float)o["mesh_end_point"][0], (float)o["mesh_end_point"][1], (float)o["mesh_end_point"][2]);
                meshList.mesh_ref_point = new Vector3((float)o["mesh_ref_point"][0], (float)o["mesh_ref_point"][1], (float)o["mesh_ref_point"][2]);
                meshList.mesh_distance = (float)o["mesh_distance"];

                //Set Mesh Lists
                meshList.mesh_indices = new List<int>();
                meshList.mesh_vertices = new List<Vector3>();
                meshList.mesh_normals = new List<Vector3>();
                meshList.mesh_uv = new List<Vector2>();

                //Set UVs
                foreach (JToken uv in mesh_u)
                {
                    // Each UV entry is a two-element array [u, v]; any further elements are
                    // ignored.
                    meshList.mesh_uv.Add(new Vector2((float)uv[0], (float)uv[1]));
                }
                //Set Indices
                foreach (JToken index in mesh_i)
                {
                    meshList.mesh_indices.Add((int)index);
                }
                //Set Extra Indices
                meshList.mesh_extra_indices = new List<List<int>>();
                // Each raw entry must have at least three elements, and element 2 must be an
                // array, or the cast and loop throw.
                foreach (JToken extraEntry in mesh_e)
                {
                    List<int> ind = new List<int>();
                    foreach (JToken extraIndex in (JArray)extraEntry[2])
                    {
                        ind.Add((int)extraIndex);
                    }
                    meshList.mesh_extra_indices.Add(ind);
                }

                //Set Vertices
                foreach (JToken vertex in mesh_v)
                {
                    // Components are first collected into a list and then the first three are
                    // used, so a vertex with extra values loses them, while one with fewer than
                    // three throws ArgumentOutOfRangeException.
                    List<float> floats = new List<float>();
                    foreach (JToken component in vertex.Children())
                    {
                        floats.Add((float)component);
                    }
                    meshList.mesh_vertices.Add(new Vector3(floats[0], floats[1], floats[2]));
                }
                //Set Normals
                foreach (JToken normal in mesh_n)
                {
                    // Normals are read in the same way as vertices, and the Create methods assign
                    // them to a mesh of the same vertex count, so both arrays need equal length.
                    List<float> floats = new List<float>();
                    foreach (JToken component in normal.Children())
                    {
                        floats.Add((float)component);
                    }
                    meshList.mesh_normals.Add(new Vector3(floats[0], floats[1], floats[2]));
                }
            }
        }

        return meshList;
    }
    /// <summary>
    /// Looks first in COBJECTS/STRUCTURE and then in COBJECTS/ASSETSTRUCTURE. If neither holds the
    /// id, the returned StructureFile has null structure_levels, which CreateStructure treats as
    /// nothing to build.
    /// </summary>
    public static StructureFile GetStructureJson(string fileID)
    {
        string path = ARCANE_DUMP + "COBJECTS/STRUCTURE/" + fileID + ".json";
        if (!File.Exists(path))
        {
            path = ARCANE_DUMP + "COBJECTS/ASSETSTRUCTURE/" + fileID + ".json";
        }
        if (!File.Exists(path))
        {
            return new StructureFile();
        }
        StructureFile objectList = new StructureFile();
        using (StreamReader r = File.OpenText(path))
        {
            using (JsonTextReader reader = new JsonTextReader(r))
            {
                // The list is created before parsing, so any structure file that exists yields a
                // non-null list, even when it has no levels.
                objectList.structure_levels = new List<int>();
                JObject o = (JObject)JToken.ReadFrom(reader);
                objectList.obj_name = (string)o["obj_name"];
                objectList.obj_scale = new Vector3((float)o["obj_scale"][0], (float)o["obj_scale"][1], (float)o["obj_scale"][2]);
                objectList.obj_render_object = (int)o["obj_render_object"];
                objectList.obj_icon = (int)o["obj_icon"];

                foreach (JToken level in o["structure_levels"])
                {
                    objectList.structure_levels.Add((int)level["level_value"]);
                }
                // asset_structure_template_id is optional, so it is checked for before the cast,
                // unlike the required keys above.
                if (o["asset_structure_template_id"] != null)
                {
                    objectList.asset_structure_template_id = (int)o["asset_structure_template_id"];
                }
            }
        }
        return objectList;
    }
    /// <summary>
    /// On a missing file it logs "File Not Found" and returns a StaticFile with fileId 0 and
    /// obj_render_object 0.
    /// </summary>
    public static StaticFile GetStaticJson(string fileID)
    {
        string path = ARCANE_DUMP + "COBJECTS/STATIC/" + fileID + ".json";
        if (!File.Exists(path))
        {
            Debug.Log("File Not Found");
            return new StaticFile() { fileId = 0 };
        }
        StaticFile objectList = new StaticFile();
        // Convert.ToInt32 throws FormatException for a non-numeric id; this runs only after the
        // file has been found.
        objectList.fileId = System.Convert.ToInt32(fileID);
        using (StreamReader r = File.OpenText(path))
        {
            using (JsonTextReader reader = new JsonTextReader(r))
            {
                JObject o = (JObject)JToken.ReadFrom(reader);
                objectList.obj_name = (string)o["obj_name"];
                objectList.obj_scale = new Vector3((float)o["obj_scale"][0], (float)o["obj_scale"][1], (float)o["obj_scale"][2]);
                objectList.obj_render_object = (int)o["obj_render_object"];
                objectList.obj_icon = (int)o["obj_icon"];
                objectList.static_collision_detect = (bool)o["static_collision_detect"];
            }
        }
        return objectList;
    }
    /// <summary>
    /// Reads name, scale, render id and icon of an item; a missing file gives an ItemFile with null
    /// name and zero ids.
    /// </summary>
    public static ItemFile GetItemJson(string fileID)
    {
        string path = ARCANE_DUMP + "COBJECTS/ITEM/" + fileID + ".json";
        if (!File.Exists(path))
        {
            return new ItemFile();
        }
        ItemFile itemList = new ItemFile();
        using (StreamReader r = File.OpenText(path))
        {
            using (JsonTextReader reader = new JsonTextReader(r))
            {
                JObject o = (JObject)JToken.ReadFrom(reader);
                itemList.obj_name = (string)o["obj_name"];
                itemList.obj_scale = new Vector3((float)o["obj_scale"][0], (float)o["obj_scale"][1], (float)o["obj_scale"][2]);
                itemList.obj_render_object = (int)o["obj_render_object"];
                itemList.obj_icon = (int)o["obj_icon"];
            }
        }
        return itemList;
    }

    /// <summary>
    /// Builds a static object from its render record and hangs textured child renders under it. A
    /// missing static file gives obj_render_object 0, so render record "0" is read next. Exceptions
    /// from reading or assembly are not caught here.
    /// </summary>
    public static GameObject CreateStatic(string filePath)
    {
        StaticFile statFile = GetStaticJson(filePath);
        if (statFile == null)
        {
            return null;
        }

        RenderFile rendFile = GetRenderJson(statFile.obj_render_object.ToString());
        // Returns before any GameObject exists, so a render without a texture set leaves nothing
        // behind in the scene.
        if (!rendFile.render_has_texture_set)
        {
            return null;
        }
        //Return the object with mesh and UVs applied
        GameObject staticObject = new GameObject(statFile.obj_name);

        // MESH ASSEMBLY
        staticObject.AddComponent<MeshFilter>();
        staticObject.AddComponent<MeshRenderer>();

        //Return the main part of the structure
        MeshFile meshFile = GetMeshJson(rendFile.polymesh_id.ToString());
        Mesh mesh = new Mesh();
        // The Mesh is attached before it is filled; the filter holds a reference, so the data set
        // below shows through it.
        staticObject.GetComponent<MeshFilter>().mesh = mesh;
        staticObject.GetComponent<MeshRenderer>().materials = new Material[] { GetMaterial(rendFile.texture_id, rendFile.texture_transparent) };
        mesh.vertices = meshFile.mesh_vertices.ToArray();
        // Triangles are set after vertices because Unity checks each triangle index against the
        // current vertex count; the reverse order would reject the indices.
        mesh.triangles = meshFile.mesh_indices.ToArray();
        mesh.uv = meshFile.mesh_uv.ToArray();
        mesh.normals = meshFile.mesh_normals.ToArray();
        // render_loc is used as world position; since the new object starts unparented, world and
        // local are the same here.
        staticObject.transform.position = rendFile.render_loc;
        foreach (int child in rendFile.render_children)
        {
            RenderFile rend = GetRenderJson(child.ToString());
            MeshFile mesh_f = GetMeshJson(rend.polymesh_id.ToString());
            if (rend.render_has_texture_set)
            {
                // Each child object is named after its render id.
                GameObject child_s = new GameObject(child.ToString());
                child_s.AddComponent<MeshFilter>();
                child_s.AddComponent<MeshRenderer>();
                Mesh child_mesh = new Mesh();
                child_s.GetComponent<MeshFilter>().mesh = child_mesh;
                child_s.GetComponent<MeshRenderer>().materials = new Material[] { GetMaterial(rend.texture_id, rend.texture_transparent) };
                child_mesh.vertices = mesh_f.mesh_vertices.ToArray();
                child_mesh.triangles = mesh_f.mesh_indices.ToArray();
                child_mesh.uv = mesh_f.mesh_uv.ToArray();
                child_mesh.normals = mesh_f.mesh_normals.ToArray();
                // Position is the parent's render_loc plus the child's, set in world space before
                // parenting; assigning transform.parent keeps world position, so with an
                // unrotated, unscaled parent at (10,0,0) and child loc (1,2,0) the child lands at
                // (11,2,0), i.e. local (1,2,0).
                child_s.transform.position = rendFile.render_loc + rend.render_loc;
                child_s.transform.parent = staticObject.transform;
            }
        }
        return staticObject;
    }
    /// <summary>
    /// Builds one root object with one child per structure level. Each level value is a render id;
    /// the level gets its mesh, textured child renders, and convex MeshColliders on both the level
    /// and its children.
    /// </summary>
    public static GameObject CreateStructure(string filePath)
    {
        StructureFile strucFile = GetStructureJson(filePath);
        if (strucFile == null)
        {
            return null;
        }

        //Return the object with mesh and UVs applied
        GameObject Structure = new GameObject(strucFile.obj_name);
        // A missing structure file reaches here with null levels, so the just-created root is
        // destroyed and null returned. A structure with an empty level list returns an empty root
        // instead.
        if (strucFile.structure_levels == null)
        {
            Destroy(Structure);
            return null;
        }
        //For every Level of the structure
        foreach (int level in strucFile.structure_levels)
        {
            //Instantiate the level parent
            GameObject Level = new GameObject(level.ToString());

            // MESH ASSEMBLY
            Level.AddComponent<MeshFilter>();
            Level.AddComponent<MeshRenderer>();

            //Return the main part of the structure
            RenderFile rendFile = GetRenderJson(level.ToString());
            if (!rendFile.render_has_texture_set)
            {
                Destroy(Level);
                continue;
            }
            MeshFile meshFile = GetMeshJson(rendFile.polymesh_id.ToString());
            Mesh mesh = new Mesh();
            Level.GetComponent<MeshFilter>().mesh = mesh;
            Level.GetComponent<MeshRenderer>().materials = new Material[] { GetMaterial(rendFile.texture_id, rendFile.texture_transparent) };
            mesh.vertices = meshFile.mesh_vertices.ToArray();
            mesh.triangles = meshFile.mesh_indices.ToArray();
            mesh.uv = meshFile.mesh_uv.ToArray();
            mesh.normals = meshFile.mesh_normals.ToArray();
            Level.transform.position = rendFile.render_loc;
            foreach (int child in rendFile.render_children)
            {
                RenderFile rend = GetRenderJson(child.ToString());
                MeshFile mesh_f = GetMeshJson(rend.polymesh_id.ToString());
                if (rend.render_has_texture_set)
                {
                    GameObject child_s = new GameObject(child.ToString());
                    child_s.AddComponent<MeshFilter>();
                    child_s.AddComponent<MeshRenderer>();
                    Mesh child_mesh = new Mesh();
                    child_s.GetComponent<MeshFilter>().mesh = child_mesh;
                    child_s.GetComponent<MeshRenderer>().materials = new Material[] { GetMaterial(rend.texture_id, rend.texture_transparent) };
                    child_mesh.vertices = mesh_f.mesh_vertices.ToArray();
                    child_mesh.triangles = mesh_f.mesh_indices.ToArray();
                    child_mesh.uv = mesh_f.mesh_uv.ToArray();
                    child_mesh.normals = mesh_f.mesh_normals.ToArray();
                    // Child position is relative to the level's render_loc, the same sum used for
                    // static and item children.
                    child_s.transform.position = rendFile.render_loc + rend.render_loc;
                    child_s.transform.parent = Level.transform;

                    // Each textured child gets its own collider built from its own mesh; convex
                    // makes Unity build a convex hull of the mesh rather than colliding with its
                    // exact triangles.
                    child_s.AddComponent<MeshCollider>();
                    //Collides
                    child_s.GetComponent<MeshCollider>().sharedMesh = child_mesh;
                    child_s.GetComponent<MeshCollider>().convex = true;
                }
            }
            // The level collider is added after its children, using the level's own mesh, also as
            // a convex hull.
            Level.AddComponent<MeshCollider>();
            //Add colliders to object here!
            Level.GetComponent<MeshCollider>().sharedMesh = mesh;
            Level.GetComponent<MeshCollider>().convex = true;
            // Parenting happens after the level's world position is set; the root was created at
            // the origin, so the level's local position equals its render_loc.
            Level.transform.parent = Structure.transform;
        }
        return Structure;
    }

    /// <summary>
    /// Works like CreateStatic without colliders, but wraps assembly in a try so any exception
    /// while building removes the partly built object and returns null.
    /// </summary>
    public static GameObject CreateItem(string filepath)
    {
        ItemFile itemFile = GetItemJson(filepath);
        if (itemFile == null)
        {
            return null;
        }

        RenderFile rendFile = GetRenderJson(itemFile.obj_render_object.ToString());
        if (rendFile == null)
        {
            return null;
        }
        if (!rendFile.render_has_texture_set)
        {
            return null;
        }
        //Return the object with mesh and UVs applied
        GameObject itemObject = new GameObject(itemFile.obj_name);
        // The object already exists here, so an exception must be caught to avoid leaving a
        // half-built object in the scene.
        try
        {
            // MESH ASSEMBLY
            itemObject.AddComponent<MeshFilter>();
            itemObject.AddComponent<MeshRenderer>();

            //Return the main part of the structure
            MeshFile meshFile = GetMeshJson(rendFile.polymesh_id.ToString());
            Mesh mesh = new Mesh();
            itemObject.GetComponent<MeshFilter>().mesh = mesh;
            itemObject.GetComponent<MeshRenderer>().materials = new Material[] { GetMaterial(rendFile.texture_id, rendFile.texture_transparent) };
            mesh.vertices = meshFile.mesh_vertices.ToArray();
            mesh.triangles = meshFile.mesh_indices.ToArray();
            mesh.uv = meshFile.mesh_uv.ToArray();
            mesh.normals = meshFile.mesh_normals.ToArray();
            itemObject.transform.position = rendFile.render_loc;
            foreach (int child in rendFile.render_children)
            {
                RenderFile rend = GetRenderJson(child.ToString());
                MeshFile mesh_f = GetMeshJson(rend.polymesh_id.ToString());
                if (rend.render_has_texture_set)
                {
                    GameObject child_s = new GameObject(child.ToString());
                    child_s.AddComponent<MeshFilter>();
                    child_s.AddComponent<MeshRenderer>();
                    Mesh child_mesh = new Mesh();
                    child_s.GetComponent<MeshFilter>().mesh = child_mesh;
                    child_s.GetComponent<MeshRenderer>().materials = new Material[] { GetMaterial(rend.texture_id, rend.texture_transparent) };
                    child_mesh.vertices = mesh_f.mesh_vertices.ToArray();
                    child_mesh.triangles = mesh_f.mesh_indices.ToArray();
                    child_mesh.uv = mesh_f.mesh_uv.ToArray();
                    child_mesh.normals = mesh_f.mesh_normals.ToArray();
                    child_s.transform.position = rendFile.render_loc + rend.render_loc;
                    child_s.transform.parent = itemObject.transform;
                }
            }
            return itemObject;
        }
        catch (System.Exception)
        {
            // Destroying the root also removes any children already parented to it; in Unity the
            // removal takes effect at the end of the frame.
            Destroy(itemObject);
            return null;
        }
    }
    /// <summary>
    /// Loads the texture from a Resources folder at TEXTURE/&lt;id&gt;; the "as Texture" cast
    /// yields null when nothing is found. Setting wrapMode on null then throws, and the empty catch
    /// swallows it, so the material simply gets no main texture.
    /// </summary>
    public static Material GetMaterial(int textureID, string textureTrans)
    {
        Material textureMat = new Material(Shader.Find("Standard"));

        Texture tex = Resources.Load("TEXTURE/" + textureID.ToString()) as Texture;
        try
        {
            // Repeat wrap makes UVs outside 0..1 tile the texture instead of clamping at its edge.
            tex.wrapMode = TextureWrapMode.Repeat;
        }
        catch { };
        textureMat.mainTexture = tex;
        // The comparison is exact and case-sensitive; null or any other value selects
        // Mobile/Diffuse.
        if (textureTrans == "ALPHA")
        {
            textureMat.shader = Shader.Find("Nature/Tree Creator Leaves");
        }
        else
        {
            textureMat.shader = Shader.Find("Mobile/Diffuse");
        }



        return textureMat;
    }

    /// <summary>
    /// Returns Vector3.zero for a null array or one with fewer than three values; values past the
    /// third are ignored.
    /// </summary>
    private static Vector3 ToVec3(float[] arr)
    {
        if (arr == null || arr.Length < 3)
        {
            return Vector3.zero;
        }
        return new Vector3(arr[0], arr[1], arr[2]);
    }

    /// <summary>
    /// Input angles are radians and are converted to degrees because Quaternion.Euler takes
    /// degrees, e.g. [0, π/2, 0] becomes 90° about Y. A null or short array gives
    /// Quaternion.identity.
    /// </summary>
    private static Quaternion ToQuat(float[] radArr)
    {
        if (radArr == null || radArr.Length < 3)
        {
            return Quaternion.identity;
        }

        return Quaternion.Euler(new Vector3(radArr[0], radArr[1], radArr[2]) * Mathf.Rad2Deg);
    }
}
