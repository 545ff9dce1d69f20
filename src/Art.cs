using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace QuotaRoulette;

// art::: the wheel's textures and sounds, read out of the embedded resources, plus the materials and hand-built meshes it's drawn with.
internal static class Art
{
    internal static Texture2D Face, Glyphs;                                                                    // labels in the brand font baked into a texture
    internal static AudioClip Tick, Spin, Win, Jackpot, Even, Lose, Bust, Coins;                              // each sound effect

    // glyphs for drawing numbers and letters (part of the brand font), in the order they're laid out in the texture
    internal const string Chars = " 0123456789$%:.-!?/+ABCDEFGHIJKLMNOPQRSTUVWXYZ'x,()";

    internal static void Load()
    {
        // One try covers every load, so a throw part-way leaves every field after it null. A
        // missing file only nulls its own field, since Tex and Wav log and return null instead of
        // throwing.
        try
        {
            Face   = Tex("wheel_face", mips: true);
            Glyphs = Tex("glyphs",     mips: false);
            Tick   = Wav("tick");  Spin = Wav("spin");
            Win    = Wav("win");   Jackpot = Wav("jackpot"); Even = Wav("even");
            Lose   = Wav("lose");  Bust    = Wav("bust");  Coins = Wav("coins");
        }
        catch (Exception e) { Plugin.Log.LogError("Quota Roulette: art failed to load: " + e); }
    }

    // embedded resources ::: art/ files baked in at build time, read out by name
    private static Stream Res(string name) => typeof(Art).Assembly.GetManifestResourceStream("QuotaRoulette." + name);
    private static Texture2D Tex(string name, bool mips)
    {
        using var s = Res(name + ".png");
        if (s == null) { Plugin.Log.LogError("Quota Roulette: " + name + ".png is missing."); return null; }
        // LoadImage takes a byte array, not a stream, so the resource is copied out first.
        var bytes = new MemoryStream(); s.CopyTo(bytes);
        // The 2x2 size is only a placeholder; LoadImage replaces it with the image's own size.
        // Clamp keeps edge texels from sampling the opposite side.
        var t = new Texture2D(2, 2, TextureFormat.RGBA32, mips) { name = "QuotaRoulette." + name, wrapMode = TextureWrapMode.Clamp, anisoLevel = 4 };
        // markNonReadable drops the CPU-side copy once it's uploaded, so the pixels can't be read
        // back afterwards.
        UnityEngine.ImageConversion.LoadImage(t, bytes.ToArray(), markNonReadable: true);
        return t;
    }
    /// <summary>a 16-bit PCM wav, read by hand</summary>
    private static AudioClip Wav(string name)
    {
        using var s = Res(name + ".wav");
        if (s == null) { Plugin.Log.LogError("Quota Roulette: sound " + name + " is missing."); return null; }
        using var r = new BinaryReader(s);
        // Skips the 12-byte RIFF header (the "RIFF" tag, the file size and "WAVE") to reach the
        // first chunk.
        r.ReadBytes(12);
        // These are the defaults if no "fmt " chunk comes before "data"; the bits check below
        // still turns away anything not 16-bit.
        int ch = 1, rate = 44100, bits = 16; byte[] data = null;
        // Stops once less than a chunk header (4-byte tag + 4-byte length) is left; chunks other
        // than fmt and data are skipped by their length.
        while (r.BaseStream.Position < r.BaseStream.Length - 8)
        {
            var tag = Encoding.ASCII.GetString(r.ReadBytes(4)); int len = r.ReadInt32();
            // The fmt fields in order are format, channels, sample rate, byte rate, block align
            // and bits per sample; anything past the first 16 bytes is skipped.
            if (tag == "fmt ") { r.ReadInt16(); ch = r.ReadInt16(); rate = r.ReadInt32(); r.ReadInt32(); r.ReadInt16(); bits = r.ReadInt16(); if (len > 16) r.ReadBytes(len - 16); }
            else if (tag == "data") { data = r.ReadBytes(len); break; }
            else r.ReadBytes(len);
        }
        if (data == null || bits != 16) { Plugin.Log.LogError("Quota Roulette: sound " + name + " isn't 16-bit PCM."); return null; }
        int n = data.Length / 2; var f = new float[n];
        // Little-endian int16 to float: -32768 becomes -1, 16384 becomes 0.5, and 32767 lands just
        // under 1.
        for (int i = 0; i < n; i++) f[i] = BitConverter.ToInt16(data, i * 2) / 32768f;
        // Samples are interleaved, so the clip length is frames per channel: 88200 stereo samples
        // make 44100 frames, one second at 44100.
        var clip = AudioClip.Create("QuotaRoulette." + name, n / ch, ch, rate, false); clip.SetData(f, 0); return clip;
    }

    // materials
    /// <summary>the HDRP/Lit material the game's own objects use, to copy from: one on the wheel by now, else one anywhere in the scene, else just make one up</summary>
    internal static Material LitSource(Component near)
    {
        Material m = null;
        // This includes inactive children; the scene-wide search after it only finds active
        // renderers.
        if (near != null)
            m = near.GetComponentsInChildren<MeshRenderer>(true).Select(r => r.sharedMaterial)
                    .FirstOrDefault(x => x != null && x.shader != null && x.shader.name == "HDRP/Lit");
        if (m == null)
            m = UnityEngine.Object.FindObjectsOfType<MeshRenderer>()
                    .Select(r => r.sharedMaterial)
                    .FirstOrDefault(x => x != null && x.shader != null && x.shader.name == "HDRP/Lit");
        // This hands back the shared material itself; Lit clones it, so the game's own material
        // isn't touched.
        if (m != null) return m;
        var s = Shader.Find("HDRP/Lit");
        return s != null ? new Material(s) : null;
    }

    /// <summary>a lit surface. the game's own materials are thick stacked layers (coat, dust, mask map) that hide any texture, so they're cloned and reduced to base colour + a few layers</summary>
    internal static Material Lit(Material src, string name, Color c, float metal, float smooth, Texture tex = null, Color? emissive = null)
    {
        // With no source this falls back to Standard, which is why _Color and _MainTex are set
        // beside the HDRP names; HasProperty skips whichever set the shader lacks.
        var m = src != null ? new Material(src) : new Material(Shader.Find("Standard"));
        m.name = "QuotaRoulette." + name;
        // Turning the keywords off stops those layers being sampled, and the maps are nulled as
        // well so none stays bound.
        foreach (var kw in new[] { "_NORMALMAP", "_NORMALMAP_TANGENT_SPACE", "_MASKMAP", "_DETAIL_MAP", "_EMISSIVE_COLOR_MAP", "_BENTNORMALMAP", "_HEIGHTMAP" }) m.DisableKeyword(kw);
        foreach (var map in new[] { "_NormalMap", "_MaskMap", "_DetailMap", "_EmissiveColorMap", "_BentNormalMap", "_HeightMap" })
            if (m.HasProperty(map)) m.SetTexture(map, null);
        if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", c);
        if (m.HasProperty("_Color"))     m.SetColor("_Color", c);
        if (m.HasProperty("_Metallic"))     m.SetFloat("_Metallic", metal);
        if (m.HasProperty("_Smoothness"))   m.SetFloat("_Smoothness", smooth);
        // A null tex also clears the source's base map, leaving just the flat colour.
        if (m.HasProperty("_BaseColorMap")) m.SetTexture("_BaseColorMap", tex);
        if (m.HasProperty("_MainTex"))      m.SetTexture("_MainTex", tex);
        if (m.HasProperty("_EmissiveColor")) m.SetColor("_EmissiveColor", emissive ?? Color.black);
        return m;
    }
    /// <summary>an HDRP/Unlit material: it ignores the moon's light and can't carry dust, coat or scratches</summary>
    internal static Material Unlit(string name, Color c, Texture map = null)
    {
        var s = Shader.Find("HDRP/Unlit");
        if (s == null) return null;
        var m = new Material(s) { name = "QuotaRoulette." + name };
        if (map != null)
        {
            m.SetFloat("_SurfaceType", 1f);     // transparent: HDRP renders it last and lets a soft edge fade
            m.SetFloat("_BlendMode",   0f);
            m.SetFloat("_ZWrite", 0f); m.SetFloat("_TransparentZWrite", 0f);
            m.SetTexture("_UnlitColorMap", map);
        }
        m.SetColor("_UnlitColor", c);
        // ValidateMaterial rebuilds HDRP's keywords from the surface type, so the texture actually gets read
        try { HDMaterial.ValidateMaterial(m); }
        catch (Exception e) { Plugin.Log.LogWarning("Quota Roulette: " + name + ": " + e.Message); }
        // This runs after ValidateMaterial so the queue sticks. 3000 is where Unity's transparent
        // queues start, so the textured one draws after opaque geometry; without a map the
        // material stays opaque.
        if (map != null && m.renderQueue < 3000) m.renderQueue = 3000;
        return m;
    }

    // primitive meshes, cached by type
    private static readonly Dictionary<PrimitiveType, Mesh> Prims = new Dictionary<PrimitiveType, Mesh>();

    /// <summary>the engine's own cube, sphere etc., made once by creating the primitive and keeping its mesh</summary>
    internal static Mesh Prim(PrimitiveType t)
    {
        // A destroyed mesh compares equal to null in Unity, so a stale entry is rebuilt rather
        // than returned.
        if (Prims.TryGetValue(t, out var cached) && cached != null) return cached;
        var go = GameObject.CreatePrimitive(t);
        var mesh = go.GetComponent<MeshFilter>().sharedMesh;
        // Only the GameObject goes; its mesh is the engine's shared asset and stays usable.
        UnityEngine.Object.Destroy(go);
        return Prims[t] = mesh;
    }

    /// <summary>a flat, facing-forward disc of radius r, built by hand</summary>
    internal static Mesh Disc(float r, int seg = 96)
    {
        // A fan: vertex 0 is the centre, 1..seg are the rim, with one triangle per segment.
        var v = new Vector3[seg + 1]; var uv = new Vector2[seg + 1]; var n = new Vector3[seg + 1]; var tri = new int[seg * 3];
        v[0] = Vector3.zero; uv[0] = new Vector2(0.5f, 0.5f); n[0] = Vector3.forward;
        for (int i = 0; i < seg; i++)
        {
            float a = i * Mathf.PI * 2f / seg, cx = Mathf.Cos(a), cy = Mathf.Sin(a);
            // u runs opposite to x (cx = 1 gives u = 0), the same mirroring Text uses; normals
            // face +Z.
            v[i + 1] = new Vector3(cx * r, cy * r, 0); uv[i + 1] = new Vector2(0.5f - cx * 0.5f, 0.5f + cy * 0.5f); n[i + 1] = Vector3.forward;
            // The modulo wraps the last triangle back to rim vertex 1.
            tri[i * 3] = 0; tri[i * 3 + 1] = 1 + i; tri[i * 3 + 2] = 1 + (i + 1) % seg;
        }
        var m = new Mesh { name = "QuotaRoulette.Disc" };
        m.vertices = v; m.uv = uv; m.normals = n; m.triangles = tri; m.RecalculateBounds();
        return m;
    }

    /// <summary>a real doughnut, major radius R, tube radius r</summary>
    internal static Mesh Torus(float R, float r, int seg = 96, int side = 12)
    {
        var v = new List<Vector3>(); var nrm = new List<Vector3>(); var tri = new List<int>();
        // There are seg + 1 rings of side + 1 points; each ring's last point repeats its first, so
        // the index maths below needs no wrap.
        for (int i = 0; i <= seg; i++)
        {
            float a = i * Mathf.PI * 2f / seg; var axis = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0);
            for (int j = 0; j <= side; j++)
            {
                float b = j * Mathf.PI * 2f / side; var dir = (axis * Mathf.Cos(b) + Vector3.forward * Mathf.Sin(b));
                v.Add(axis * R + dir * r); nrm.Add(dir);
            }
        }
        // The stride between one ring and the next in the vertex list.
        int row = side + 1;
        for (int i = 0; i < seg; i++) for (int j = 0; j < side; j++)
        {
            int a = i * row + j, b = (i + 1) * row + j;
            // Wound so each face points along its outward tube normal, the inner wall's included.
            tri.AddRange(new[] { a, b, a + 1, b, b + 1, a + 1 });
        }
        var m = new Mesh { name = "QuotaRoulette.Torus" };
        m.SetVertices(v); m.SetNormals(nrm); m.SetTriangles(tri, 0); m.RecalculateBounds();
        return m;
    }

    /// <summary>a flat wedge: a long isosceles triangle in the face plane, `length` tall, `width` across at the base, thick enough to read edge-on. drop it on a face's spoke and it's that divider's blade</summary>
    internal static Mesh Wedge(float length, float width, float thick)
    {
        float hw = width / 2, ht = thick / 2;
        var tip = Vector3.zero; var baseLeft = new Vector3(-hw, length, 0); var baseRight = new Vector3(hw, length, 0);
        var pts = new[] { tip + Vector3.forward * ht, baseLeft + Vector3.forward * ht, baseRight + Vector3.forward * ht,
                          tip - Vector3.forward * ht, baseLeft - Vector3.forward * ht, baseRight - Vector3.forward * ht };
        var b = new FaceBuilder { pts = pts, v = new List<Vector3>(), tri = new List<int>() };
        // Each face gets its own copies of its corners, so RecalculateNormals gives flat faces
        // with hard edges. Two triangle faces come first, then three quads for the sides.
        AddFace(new[] { 0, 1, 2 }, ref b); AddFace(new[] { 3, 5, 4 }, ref b);
        AddFace(new[] { 0, 3, 4, 1 }, ref b); AddFace(new[] { 1, 4, 5, 2 }, ref b); AddFace(new[] { 2, 5, 3, 0 }, ref b);
        var m = new Mesh { name = "QuotaRoulette.Wedge" };
        m.SetVertices(b.v); m.SetTriangles(b.tri, 0); m.RecalculateNormals();
        // Normals are recalculated again because FixWinding may have flipped triangles after the
        // first pass.
        FixWinding(m); m.RecalculateNormals(); m.RecalculateBounds();
        return m;
    }

    /// <summary>point each triangle's normal away from the shape's centre instead of in</summary>
    private static void FixWinding(Mesh m)
    {
        var v = m.vertices; var tri = m.triangles; var c = m.bounds.center;
        for (int i = 0; i < tri.Length; i += 3)
        {
            var a = v[tri[i]]; var b = v[tri[i + 1]]; var d = v[tri[i + 2]];
            // The cross product of two edges gives the face normal; if it points back toward the
            // bounds centre, two indices are swapped to reverse it.
            if (Vector3.Dot(Vector3.Cross(b - a, d - a), (a + b + d) / 3f - c) < 0) { int s = tri[i + 1]; tri[i + 1] = tri[i + 2]; tri[i + 2] = s; }
        }
        m.triangles = tri;
    }

    /// <summary>type a string out as quads along X (for a curved panel you rotate it into place)</summary>
    internal static void Text(Mesh m, string text, float h, float maxWidth)
    {
        text = (text ?? "").ToUpperInvariant().Replace('×', 'x');
        float advance = h * 0.62f;
        // If the text is too wide, the advance shrinks to fit and the height shrinks with it,
        // keeping the 0.62 ratio. For example, h 1 with 10 chars is 6.2 wide; with maxWidth 3,
        // advance becomes 0.3 and h about 0.48.
        if (text.Length * advance > maxWidth && text.Length > 0) { advance = maxWidth / text.Length; h = advance / 0.62f; }
        var v = new List<Vector3>(); var uv = new List<Vector2>(); var tri = new List<int>();
        // The text is centred on the origin: the first character sits toward +X and the rest run
        // toward -X.
        float x0 = text.Length * advance / 2f;
        for (int i = 0; i < text.Length; i++)
        {
            // An X straight after a digit becomes the small x times sign, so "2X" reads as a
            // multiplier while words keep their X.
            int k = Chars.IndexOf(text[i] == 'X' && i > 0 && char.IsDigit(text[i - 1]) ? 'x' : text[i]);
            // A space (index 0) and any character not in Chars (-1) get no quad but still take up
            // their slot.
            if (k <= 0) continue;
            float cx = x0 - (i + 0.5f) * advance;
            // Glyphs is an 8 by 8 grid with row 0 at the top. For example, k = 9 ('8') is column
            // 1, row 1: u 0.125..0.25, v 0.75..0.875.
            float u0 = (k % 8) / 8f; float v1 = 1f - (k / 8) / 8f; float u1 = u0 + 0.125f; float v0 = v1 - 0.125f;
            int b = v.Count;
            // u0 sits at +X, mirroring the cell the same way the disc's uv does.
            v.Add(new Vector3(cx + h / 2, -h / 2, 0)); uv.Add(new Vector2(u0, v0));
            v.Add(new Vector3(cx - h / 2, -h / 2, 0)); uv.Add(new Vector2(u1, v0));
            v.Add(new Vector3(cx - h / 2, h / 2, 0));  uv.Add(new Vector2(u1, v1));
            v.Add(new Vector3(cx + h / 2, h / 2, 0));  uv.Add(new Vector2(u0, v1));
            tri.AddRange(new[] { b, b + 2, b + 1, b, b + 3, b + 2 });
        }
        m.Clear(); m.SetVertices(v); m.SetUVs(0, uv); m.SetTriangles(tri, 0);
        var n = new Vector3[v.Count]; for (int i = 0; i < n.Length; i++) n[i] = Vector3.forward;
        m.normals = n; m.RecalculateBounds();
    }

    // face builder: triangulate `idx` (a fan around pts[idx[0]]), appending vertices+tris
    private struct FaceBuilder { public List<Vector3> v; public Vector3[] pts; public List<int> tri; }
    private static void AddFace(int[] idx, ref FaceBuilder builder)
    {
        int b = builder.v.Count; foreach (var k in idx) builder.v.Add(builder.pts[k]);
        // A fan from idx[0], so a quad's 4 indices make 2 triangles; this only holds for convex
        // faces.
        for (int k = 1; k + 1 < idx.Length; k++) builder.tri.AddRange(new[] { b, b + k, b + k + 1 });
    }
}
