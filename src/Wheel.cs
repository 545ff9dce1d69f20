/*
 * Builds a casino-style wheel next to the company deposit desk when the company building scene
 * loads, animates it every frame, and turns spin messages into sound, text and confetti.
 * OnSceneLoaded only schedules the build. Tick then does it: Remove, Place and Build. Build stores
 * the parts Tick needs (disc, pointer, bulbs, status mesh, audio, trigger, lamp, confetti) in
 * static fields. From then on Tick drives the disc from Spinner while a spin runs and keeps the
 * prompt and sign in line with the current view. The host also rebroadcasts that view. OnSpinStart
 * and OnSpinEnd set Angle and the result shown, and Remove nulls every stored reference, so Root
 * being null is what marks "no wheel" everywhere.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;

namespace QuotaRoulette
{
    /// The wheel itself: a casino wheel with running lights, a pointer, a sign
    /// and confetti, built in code and stood on the floor beside the company counter.
    internal static class Wheel
    {
        /// <summary>
        /// Parent of every built part; null means no wheel, and Tick, Replace and DropPoint all
        /// branch on it.
        /// </summary>
        internal static GameObject Root;
        /// <summary>
        /// Disc rotation in degrees about local Z; it survives Remove, so a rebuilt wheel shows the
        /// same position, and it is set from Spinner during a spin and from spin messages at start
        /// and end.
        /// </summary>
        internal static float Angle;

        /// <summary>
        /// Centre of the disc in wheel-local space, 1.75 above the floor; most parts are placed as
        /// offsets from it.
        /// </summary>
        static readonly Vector3 C = new Vector3(0, 1.75f, 0);
        /// <summary>
        /// Face disc radius, backboard radius (also the lamp's forward offset) and the radius of
        /// the bulb ring, which sits just outside the rim at FaceR + 0.03.
        /// </summary>
        const float FaceR = 0.92f, BackR = 1.10f, BulbR = 1.04f;
        /// <summary>
        /// Bulbs are spaced evenly, so 24 gives one every 15 degrees.
        /// </summary>
        const int Bulbs = 24;

        static Transform _disc, _pointer;
        static MeshRenderer[] _bulbs;
        static Material _bulbOn, _bulbOff;
        static Mesh _status;
        static string _statusText;
        static AudioSource _audio;
        static InteractTrigger _trigger;
        static HDAdditionalLightData _lamp;
        static readonly List<ParticleSystem> _confetti = new List<ParticleSystem>();
        /// <summary>
        /// _flick is the pointer's kick strength, set to 1 on each peg crossing and decaying to 0;
        /// _flickSign is +1 or -1 by spin direction.
        /// </summary>
        static float _flick, _flickSign = 1;
        /// <summary>
        /// All are Time.time values; _buildAt of -1 means no build is pending, since Tick only acts
        /// on values above zero.
        /// </summary>
        static float _resultUntil, _celebrateUntil, _viewTimer, _buildAt = -1;
        /// <summary>
        /// _lastPeg is the peg sector the disc was last in; _tries counts build attempts since the
        /// company scene loaded.
        /// </summary>
        static int _lastPeg, _tries;
        /// <summary>
        /// Result text for the sign, shown until _resultUntil; null when there is none.
        /// </summary>
        static string _result;

        internal static bool Built => Root != null;

        /// <summary>Where a paid-out item falls: just in front of the wheel.</summary>
        internal static Vector3 DropPoint => Root != null
            ? Root.transform.TransformPoint(new Vector3(UnityEngine.Random.Range(-0.4f, 0.4f), 0.8f, 1.3f))
            : (UnityEngine.Object.FindObjectOfType<DepositItemsDesk>()
                is DepositItemsDesk d ? d.transform.position + Vector3.up : Vector3.zero);

        /// <summary>
        /// Runner.Ensure runs for every scene, but only the company building schedules a build, 1.5
        /// seconds later, for Tick to carry out.
        /// </summary>
        internal static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            Runner.Ensure();
            if (scene.name == "CompanyBuilding")
            {
                _buildAt = Time.time + 1.5f;
                // Retries after a failed build count afresh for each visit.
                _tries = 0;
            }
        }

        /// <summary>
        /// Does nothing when no wheel stands; otherwise Build runs Place again, so the current
        /// placement settings are read anew.
        /// </summary>
        internal static void Replace()
        {
            if (!Built) return;
            Remove();
            Build();
        }

        /// <summary>
        /// Tears the wheel down without scheduling another build.
        /// </summary>
        internal static void Fail()
        {
            Remove();
        }

        /// <summary>
        /// Deactivating first hides the wheel at once, since Destroy only takes effect at the end
        /// of the frame; nulling every field makes Built false and stops Tick from touching
        /// destroyed parts.
        /// </summary>
        static void Remove()
        {
            if (Root != null)
            {
                Root.SetActive(false);
                UnityEngine.Object.Destroy(Root);
            }
            Root = null;
            _disc = null;
            _pointer = null;
            _bulbs = null;
            _status = null;
            _statusText = null;
            _audio = null;
            _trigger = null;
            _lamp = null;
            // The particle systems were children of Root, so their entries would point at
            // destroyed objects.
            _confetti.Clear();
        }

        // ---- where things go -------------------------------------------
        // Try spots beside the counter, check there is level floor under them,
        // keep clear of the way in and the dropship, and take the first spot
        // with room for the whole wheel.

        /// <param name="p">The spot to test; the ray comes down from above it</param>
        static bool Floor(Vector3 p, float refY, int mask, out Vector3 floor)
        {
            // floor holds p even on failure, so the out value is always set.
            floor = p;
            // The ray starts 2 above the reference floor and reaches 5, so it finds surfaces down
            // to 3 below it; trigger colliders are ignored.
            if (!Physics.Raycast(new Vector3(p.x, refY + 2f, p.z), Vector3.down,
                    out RaycastHit h, 5f, mask, QueryTriggerInteraction.Ignore)) return false;
            // Rejects hits more than 1.2 from the reference height (steps, counter tops, pits) and
            // surfaces whose normal has y below 0.8, which is slopes steeper than about 37
            // degrees.
            if (Mathf.Abs(h.point.y - refY) > 1.2f || h.normal.y < 0.8f) return false;
            floor = h.point;
            return true;
        }

        /// <summary>
        /// Horizontal distance from p to the segment a-b: heights are flattened, p is projected
        /// onto the line and t is clamped to the segment. With a=(0,0,0), b=(10,0,0), p=(4,5,3):
        /// t=0.4, the closest point is (4,0,0), distance 3. A segment shorter than 0.01 counts as
        /// the point a.
        /// </summary>
        static float SegDist(Vector3 p, Vector3 a, Vector3 b)
        {
            p.y = a.y = b.y = 0f;
            Vector3 ab = b - a;
            float t = ab.sqrMagnitude < 1e-4f ? 0f
                : Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude);
            return Vector3.Distance(p, a + ab * t);
        }

        /// <summary>
        /// Produces a position and rotation beside the desk: either the configured manual offsets,
        /// or the first searched spot that passes the floor, path, dropship and clearance tests.
        /// </summary>
        static void Place(DepositItemsDesk desk, out Vector3 pos, out Quaternion rot)
        {
            var start = StartOfRound.Instance;
            // Literal layer mask used only when StartOfRound is not available.
            int mask = start != null ? start.collidersAndRoomMaskAndDefault : 1107298561;
            Vector3 deskCentre = desk.triggerCollider != null
                ? desk.triggerCollider.bounds.center : desk.transform.position;
            // The entrance is the ship door node, else the elevator, else a point 15 units along
            // +X from the desk when no StartOfRound exists.
            Vector3 entrance = start != null && start.shipDoorNode != null ? start.shipDoorNode.position
                : start != null ? start.elevatorTransform.position : deskCentre + Vector3.right * 15f;

            // Axis-aligned directions from the counter: out toward the entrance side, and along it.
            Vector3 outward = (entrance - deskCentre).x >= 0 ? Vector3.right : Vector3.left;
            // Points along Z away from the entrance; the search tries both signs, so this only
            // decides which side is tried first.
            Vector3 across = (entrance - deskCentre).z <= 0 ? Vector3.forward : Vector3.back;

            // The floor height in front of the counter is what every spot answers to.
            float refY = deskCentre.y - 1f;
            // Probes 1.5 out from the counter and 0.5 up; if nothing is hit, refY stays at 1 below
            // the desk centre.
            if (Physics.Raycast(deskCentre + outward * 1.5f + Vector3.up * 0.5f, Vector3.down,
                    out RaycastHit look, 5f, mask, QueryTriggerInteraction.Ignore))
                refY = look.point.y;

            // May be null; the dropship distance test is then skipped.
            var drop = UnityEngine.Object.FindObjectOfType<ItemDropship>();

            // Every candidate faces a point 4 out from the counter, flattened to the horizontal,
            // plus the configured PlaceTurn in degrees.
            Vector3 lookAt = deskCentre + outward * 4f;
            Quaternion Facing(Vector3 cand)
            {
                Vector3 f = lookAt - cand; f.y = 0;
                // A candidate within 0.5 of the look point has no reliable direction, so it faces
                // straight outward.
                if (f.sqrMagnitude < 0.25f) f = outward;
                return Quaternion.LookRotation(f.normalized, Vector3.up)
                     * Quaternion.Euler(0, Plugin.PlaceTurn.Value, 0);
            }
            lookAt.y = refY;

            // Manual mode skips every clearance test; without floor at the wanted spot, the wheel
            // stands at refY there.
            if (Plugin.ManualPlacement.Value)
            {
                var want = deskCentre + outward * Plugin.PlaceOut.Value + across * Plugin.PlaceAlong.Value;
                if (!Floor(want, refY, mask, out pos)) pos = new Vector3(want.x, refY, want.z);
                rot = Facing(pos);
                return;
            }

            // The first floor found is remembered even if later tests reject it, so the warning
            // case still stands the wheel on real floor.
            Vector3 fallback = Vector3.zero;
            bool have = false;
            // 6 distances along × 2 sides × 4 depths give 48 candidates in this order. The first
            // is desk + outward·2.5 + across·4, then depths 1.8, 3.5 and 5 on that side, then the
            // other side.
            float[] along = { 4f, 5f, 3.2f, 6f, 7f, 8.5f };
            float[] side = { 1f, -1f };
            float[] depth = { 2.5f, 1.8f, 3.5f, 5f };
            foreach (float f in along) foreach (float s in side) foreach (float t in depth)
            {
                Vector3 cand = deskCentre + outward * t + across * (f * s);
                if (!Floor(cand, refY, mask, out Vector3 floor)) continue;
                if (!have) { fallback = floor; have = true; }

                // Keep the path from the counter to the entrance clear.
                if (SegDist(floor, deskCentre, entrance) < 2.2f) continue;
                // Keeps 4 clear of the dropship.
                if (drop != null && Vector3.Distance(floor, drop.transform.position) < 4f) continue;

                var rotation = Facing(floor);
                // The box is centred 1.75 up and extends 1.6 each way, from 0.15 to 3.35, so the
                // floor itself does not count as an overlap; in the wheel's rotation it is
                // slightly wider and deeper than the 2.2 × 0.3 body collider.
                if (Physics.CheckBox(floor + Vector3.up * 1.75f, new Vector3(1.15f, 1.6f, 0.45f),
                        rotation, mask, QueryTriggerInteraction.Ignore)) continue;

                // The first candidate passing every test wins.
                pos = floor; rot = rotation; return;
            }

            Plugin.Log.LogWarning("Quota Roulette: no clear spot found beside the counter; " +
                "standing it at the first floor found (Manual placement can move it).");
            // With no floor found anywhere, it falls back to 2.5 out and 4 across at refY.
            pos = have ? fallback : new Vector3(deskCentre.x, refY, deskCentre.z) + outward * 2.5f + across * 4f;
            rot = Facing(pos);
        }

        /// <summary>
        /// Returns without a wheel when the desk or the face texture is missing; Tick retries only
        /// in the first case.
        /// </summary>
        static void Build()
        {
            var desk = UnityEngine.Object.FindObjectOfType<DepositItemsDesk>();
            if (desk == null || Art.Face == null) return;

            Place(desk, out Vector3 p, out Quaternion rot);

            Root = new GameObject("QuotaRoulette.Wheel");
            // Putting it in the desk's scene means it goes away when that scene unloads.
            SceneManager.MoveGameObjectToScene(Root, desk.gameObject.scene);
            Root.transform.SetPositionAndRotation(p, rot);
            var root = Root.transform;

            // Each material takes the desk's lit source, a colour and two surface values; the face
            // also takes its texture.
            var litSrc = Art.LitSource(desk);
            var redM = Art.Lit(litSrc, "Red", new Color(0.42f, 0.05f, 0.04f), 0.35f, 0.45f);
            var steelM = Art.Lit(litSrc, "Steel", new Color(0.13f, 0.13f, 0.14f), 0.85f, 0.5f);
            var brassM = Art.Lit(litSrc, "Brass", new Color(0.8f, 0.6f, 0.26f), 0.9f, 0.62f);
            var faceM = Art.Lit(litSrc, "Face", Color.white, 0f, 0.4f, Art.Face);
            // When an unlit material cannot be made, the brass and steel materials stand in, so on
            // and off bulbs still differ.
            _bulbOn = Art.Unlit("BulbOn", new Color(1f, 0.86f, 0.45f)) ?? brassM;
            _bulbOff = Art.Unlit("BulbOff", new Color(0.3f, 0.17f, 0.07f)) ?? steelM;

            // Shared unit primitives; each Part sets its size by scale.
            var cube = Art.Prim(PrimitiveType.Cube);
            var cyl = Art.Prim(PrimitiveType.Cylinder);
            var sph = Art.Prim(PrimitiveType.Sphere);
            // Turns a cylinder's axis from Y to Z, so discs face out from the backboard.
            var flat = Quaternion.Euler(90, 0, 0);

            // Base, legs and backboard.
            Part("Base", root, cube, redM, new Vector3(0, 0.06f, -0.10f), Quaternion.identity, new Vector3(1.8f, 0.12f, 0.8f));
            Part("Plinth", root, cube, steelM, new Vector3(0, 0.15f, -0.12f), Quaternion.identity, new Vector3(1.5f, 0.06f, 0.5f));
            foreach (float x in new[] { -0.7f, 0.7f })
                Part("Leg", root, cube, steelM, new Vector3(x, 1.65f, -0.14f), Quaternion.identity, new Vector3(0.08f, 3.3f, 0.08f));
            Part("Back", root, cyl, redM, C + new Vector3(0, 0, -0.06f), flat, new Vector3(2.2f, 0.04f, 2.2f));
            Part("Axle", root, cyl, steelM, C + new Vector3(0, 0, -0.12f), flat, new Vector3(0.12f, 0.05f, 0.12f));

            // Only this transform turns with Angle; the face, hub and pegs ride on it.
            _disc = new GameObject("Disc").transform;
            _disc.SetParent(root, false); _disc.localPosition = C;
            var face = new GameObject("Face"); face.transform.SetParent(_disc, false);
            face.AddComponent<MeshFilter>().sharedMesh = Art.Disc(FaceR, 96);
            face.AddComponent<MeshRenderer>().sharedMaterial = faceM;
            Part("Hub", _disc, cyl, brassM, new Vector3(0, 0, 0.03f), flat, new Vector3(0.2f, 0.03f, 0.2f));
            // One peg per entry of Outcomes.Layout, 22.5 degrees apart just inside the face edge
            // and 0.03 in front; Tick counts crossings with the same 22.5 spacing.
            for (int i = 0; i < Outcomes.Layout.Length; i++)
                Part("Peg", _disc, cyl, brassM,
                    Quaternion.Euler(0, 0, i * 22.5f) * new Vector3(0, FaceR - 0.05f, 0) + new Vector3(0, 0, 0.03f),
                    flat, new Vector3(0.03f, 0.03f, 0.03f));

            // The rim is parented to the root, not the disc, so it stays still.
            var rim = new GameObject("Rim"); rim.transform.SetParent(root, false); rim.transform.localPosition = C;
            rim.AddComponent<MeshFilter>().sharedMesh = Art.Torus(FaceR + 0.03f, 0.035f, 96, 12);
            rim.AddComponent<MeshRenderer>().sharedMaterial = brassM;

            // Bulb i sits at i × 15 degrees on radius BulbR; shadows are off and the renderer is
            // cached so Tick can swap materials.
            _bulbs = new MeshRenderer[Bulbs];
            for (int i = 0; i < Bulbs; i++)
            {
                var b = Part("Bulb", root, sph, _bulbOff, C + Quaternion.Euler(0, 0, i * 360f / Bulbs) * new Vector3(0, BulbR, 0),
                    Quaternion.identity, Vector3.one * 0.07f);
                b.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                _bulbs[i] = b.GetComponent<MeshRenderer>();
            }

            // The pointer pivots 1.12 above the disc centre with its wedge hanging 0.24 below, so
            // turning the pointer swings the wedge tip across the pegs.
            _pointer = new GameObject("Pointer").transform;
            _pointer.SetParent(root, false);
            _pointer.localPosition = C + new Vector3(0, 1.12f, 0.1f);
            var wedge = new GameObject("Wedge"); wedge.transform.SetParent(_pointer, false);
            wedge.transform.localPosition = new Vector3(0, -0.24f, 0);
            wedge.AddComponent<MeshFilter>().sharedMesh = Art.Wedge(0.26f, 0.16f, 0.05f);
            wedge.AddComponent<MeshRenderer>().sharedMaterial = brassM;
            Part("PointerCap", _pointer, sph, redM, new Vector3(0, 0, 0.01f), flat, new Vector3(0.1f, 0.04f, 0.1f));

            // Sign on top.
            Part("Sign", root, cube, redM, new Vector3(0, 3.2f, -0.06f), Quaternion.identity, new Vector3(1.9f, 0.56f, 0.06f));
            Part("SignTrim", root, cube, brassM, new Vector3(0, 3.2f, -0.07f), Quaternion.identity, new Vector3(1.98f, 0.64f, 0.04f));

            var goldText = Art.Unlit("Title", new Color(1f, 0.82f, 0.4f), Art.Glyphs);
            var whiteText = Art.Unlit("Status", new Color(1f, 0.97f, 0.9f), Art.Glyphs);
            // Without both text materials, _status stays null and SetStatus never writes.
            if (goldText != null && whiteText != null)
            {
                var title = new Mesh { name = "QuotaRoulette.Title" };
                Art.Text(title, "QUOTA ROULETTE", 0.20f, 1.75f);
                TextPart("Title", root, title, goldText, new Vector3(0, 3.3f, -0.02f));
                _status = new Mesh { name = "QuotaRoulette.Status" };
                TextPart("Status", root, _status, whiteText, new Vector3(0, 3.07f, -0.02f));
            }

            // A warm light above the wheel.
            var ln = new GameObject("Lamp"); ln.transform.SetParent(root, false);
            // The lamp sits 1.2 above the disc centre and BackR in front of it.
            ln.transform.localPosition = C + new Vector3(0, 1.2f, BackR);
            ln.AddComponent<Light>().type = LightType.Point;
            // 700 lumens at rest; Tick flashes it between 1800 and 500 while celebrating.
            _lamp = ln.AddComponent<HDAdditionalLightData>();
            _lamp.lightUnit = LightUnit.Lumen;
            _lamp.intensity = 700;
            _lamp.range = 6f;
            _lamp.color = new Color(1f, 0.82f, 0.6f);

            var au = new GameObject("Audio"); au.transform.SetParent(root, false);
            au.transform.localPosition = C;
            // Placed at the disc centre; linear rolloff from 3 to 32, and the desk's mixer group
            // is borrowed when the desk has audio.
            _audio = au.AddComponent<AudioSource>();
            _audio.playOnAwake = false;
            _audio.spatialBlend = 1f;             // fully 3D
            _audio.rolloffMode = AudioRolloffMode.Linear;
            _audio.minDistance = 3f; _audio.maxDistance = 32f;
            _audio.dopplerLevel = 0f;
            if (desk.deskAudio != null) _audio.outputAudioMixerGroup = desk.deskAudio.outputAudioMixerGroup;

            // Solid body on the Room layer.
            int body = LayerMask.NameToLayer("Room");
            // Layer 8 is used only if the "Room" lookup fails.
            var bd = new GameObject("Body"); bd.transform.SetParent(root, false);
            bd.layer = body >= 0 ? body : 8;
            var bc = bd.AddComponent<BoxCollider>();
            bc.center = new Vector3(0, 1.65f, -0.08f);
            bc.size = new Vector3(2.2f, 3.3f, 0.3f);

            // The spin prompt; Tick keeps its enabled state and texts current.
            _trigger = Trigger(root);

            // A scan node, so the scanner names the wheel.
            var sc = new GameObject("ScanNode"); sc.transform.SetParent(root, false);
            sc.transform.localPosition = C;
            // Layer 22 is used only if the "ScanNode" lookup fails; the trigger box keeps the
            // default size.
            int lay = LayerMask.NameToLayer("ScanNode"); sc.layer = lay >= 0 ? lay : 22;
            var scCol = sc.AddComponent<BoxCollider>(); scCol.isTrigger = true;
            var scan = sc.AddComponent<ScanNodeProperties>();
            scan.headerText = "Quota Roulette"; scan.subText = "Meet the quota, then spin";
            scan.nodeType = 0; scan.minRange = 1; scan.maxRange = 20; scan.requiresLineOfSight = true;

            // One burst per colour, fired on a good result.
            foreach (var c in new[] { new Color(1f, 0.8f, 0.25f), new Color(0.85f, 0.12f, 0.1f), new Color(0.95f, 0.95f, 0.92f) })
            { var cf = Confetti(root, c); if (cf != null) _confetti.Add(cf); }

            // Syncing the peg index to the current Angle stops the first Tick from clicking, and
            // the disc shows the kept angle at once.
            _lastPeg = Mathf.FloorToInt(Angle / 22.5f);
            _disc.localRotation = Quaternion.Euler(0, 0, Angle);
            Plugin.Log.LogInfo($"Quota Roulette: wheel stands at {p} facing {rot.eulerAngles.y:0} deg" +
                (Plugin.ManualPlacement.Value ? " (manual)." : "."));
        }

        /// <summary>
        /// Creates a named child with shared mesh and material at the given local position,
        /// rotation and scale, and returns it so the caller can adjust its renderer.
        /// </summary>
        static GameObject Part(string name, Transform parent, Mesh mesh, Material mat,
            Vector3 at, Quaternion rot, Vector3 scale)
        {
            var o = new GameObject(name);
            o.transform.SetParent(parent, false);
            o.transform.localPosition = at; o.transform.localRotation = rot; o.transform.localScale = scale;
            o.AddComponent<MeshFilter>().sharedMesh = mesh;
            o.AddComponent<MeshRenderer>().sharedMaterial = mat;
            return o;
        }

        /// <summary>A text mesh that casts no shadow.</summary>
        static void TextPart(string name, Transform parent, Mesh mesh, Material mat, Vector3 at)
        {
            var o = new GameObject(name);
            o.transform.SetParent(parent, false);
            o.transform.localPosition = at;
            o.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = o.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        // ---- the interactable --------------------------------------------

        static InteractTrigger Trigger(Transform t)
        {
            var go = new GameObject("SpinTrigger");
            go.transform.SetParent(t, false);
            // Sits 0.25 in front of the disc centre, covering a 2 × 2 area of the face.
            go.transform.localPosition = C + new Vector3(0, 0, 0.25f);

            int layer = LayerMask.NameToLayer("InteractableObject");
            // Layer 9 is used only if the "InteractableObject" lookup fails.
            go.layer = layer >= 0 ? layer : 9;
            go.tag = "InteractTrigger";
            var col = go.AddComponent<BoxCollider>();
            col.isTrigger = true;
            col.size = new Vector3(2f, 2f, 0.5f);

            var tr = go.AddComponent<InteractTrigger>();
            // A trigger added in code has its UnityEvents null; fill every
            // event field in before anything can use the trigger.
            foreach (var f in typeof(InteractTrigger).GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (typeof(UnityEventBase).IsAssignableFrom(f.FieldType) && f.GetValue(tr) == null)
                    f.SetValue(tr, Activator.CreateInstance(f.FieldType));

            // The hover icon is the local player's grab icon, or none when no local player is
            // known yet.
            var local = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
            tr.hoverTip = $"Spin the wheel : [E]";
            tr.disabledHoverTip = "";
            tr.hoverIcon = local != null ? local.grabItemIcon : null;
            // Starts disabled; Tick enables it each frame only while Host.WhyNot reports no
            // reason.
            tr.interactable = false;
            tr.oneHandedItemAllowed = true;
            tr.twoHandedItemAllowed = true;
            tr.holdInteraction = false;
            // Presses are at least 1 second apart.
            tr.interactCooldown = true;
            tr.cooldownTime = 1.0f;

            // The presser is ignored: the local name goes to Net.AskSpin, and the outcome comes
            // back through OnSpinStart and OnSpinEnd or Refused.
            tr.onInteract.AddListener((PlayerControllerB _) =>
            {
                if (Spinner.Active) return;
                Play(Art.Tick, 0.8f);
                Net.AskSpin(Host.LocalName());
            });
            return tr;
        }

        // ---- effects -------------------------------------------------------

        /// One colour of paper, thrown in a cone up and forward from the wheel.
        static ParticleSystem Confetti(Transform t, Color c)
        {
            // Returns null when the material cannot be made; Build leaves such colours out.
            var mat = Art.Unlit("Confetti", c);
            if (mat == null) return null;

            var go = new GameObject("Confetti");
            go.transform.SetParent(t, false);
            go.transform.localPosition = C + new Vector3(0, -0.2f, 0.4f);
            // Particles leave along local Z, which this rotation points up and forward along (0,
            // 1, 0.55).
            go.transform.localRotation = Quaternion.LookRotation(new Vector3(0, 1f, 0.55f), Vector3.back);

            var ps = go.AddComponent<ParticleSystem>();
            // Stopped and cleared straight after creation; with a zero rate below, particles
            // appear only through Emit.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.playOnAwake = false; main.loop = false; main.duration = 1f;
            main.maxParticles = 300;
            main.startLifetime = new ParticleSystem.MinMaxCurve(1.8f, 3f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(3.5f, 7f);
            main.startSize3D = true;
            main.startSizeX = new ParticleSystem.MinMaxCurve(0.05f, 0.08f);
            main.startSizeY = new ParticleSystem.MinMaxCurve(0.03f, 0.045f);
            main.startSizeZ = new ParticleSystem.MinMaxCurve(0.005f, 0.008f);
            main.startRotation3D = true;
            main.startRotationX = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2);
            main.startRotationY = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2);
            main.startRotationZ = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2);
            main.gravityModifier = 0.55f;
            // World space keeps thrown paper where it is rather than following the wheel.
            main.simulationSpace = ParticleSystemSimulationSpace.World;

            var emission = ps.emission;
            emission.rateOverTime = 0f;

            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = 38f;
            shape.radius = 0.35f;

            var rot = ps.rotationOverLifetime;       // paper catches the light as it turns
            rot.enabled = true; rot.separateAxes = true;
            rot.x = new ParticleSystem.MinMaxCurve(-9f, 9f);
            rot.y = new ParticleSystem.MinMaxCurve(-9f, 9f);
            rot.z = new ParticleSystem.MinMaxCurve(-9f, 9f);

            var limit = ps.limitVelocityOverLifetime;
            // Caps particle speed at 6 and damps anything faster, so the burst slows into drifting
            // paper.
            limit.enabled = true; limit.limit = 6f; limit.dampen = 0.08f;

            var r = go.GetComponent<ParticleSystemRenderer>();
            r.renderMode = ParticleSystemRenderMode.Mesh;
            // Cube meshes sized as flakes, e.g. 0.05–0.08 by 0.03–0.045 by 0.005–0.008.
            r.mesh = Art.Prim(PrimitiveType.Cube);
            r.sharedMaterial = mat;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            return ps;
        }

        /// <summary>Per frame: builds the wheel when due, turns it, clicks on each peg,
        /// runs the lights and keeps the prompt and sign up to date.</summary>
        internal static void Tick()
        {
            if (_buildAt > 0 && Time.time >= _buildAt)
            {
                _buildAt = -1;
                Remove();       // a failed earlier attempt must not leave a doubled wheel
                // Any exception removes the partial wheel. If no wheel results and the desk is
                // still missing, the build is retried a second later, up to six attempts in all
                // (_tries reaches 6 on the sixth); a failure with the desk present is not retried.
                try { Build(); }
                catch (Exception e) { Plugin.Log.LogError("Quota Roulette: building the wheel failed: " + e); Remove(); }
                // The desk sometimes is not there yet when the scene opens; try again shortly.
                if (Root == null && ++_tries < 6
                    && UnityEngine.Object.FindObjectOfType<DepositItemsDesk>() == null)
                    _buildAt = Time.time + 1f;
            }
            // Everything below needs the built parts.
            if (Root == null) return;

            float dt = Time.deltaTime;
            float speed = 0f;
            // While a spin runs, Spinner supplies the angle and speed; otherwise Angle stays where
            // the last message set it and speed is 0.
            if (Spinner.Active) Angle = Spinner.Angle(out speed);
            _disc.localRotation = Quaternion.Euler(0, 0, Angle);

            // FloorToInt gives each 22.5-degree sector an index, negatives included: at 50 degrees
            // the index is 2, and passing 67.5 makes it 3 and clicks. Tick volume is 0.55 + 0.45 ×
            // (1 − speed): 1.0 at rest, 0.55 at speed 1.
            int peg = Mathf.FloorToInt(Angle / 22.5f);
            if (peg != _lastPeg)
            {
                _lastPeg = peg;
                _flick = 1f;
                if (_audio != null) _audio.pitch = UnityEngine.Random.Range(0.94f, 1.08f);
                Play(Art.Tick, 0.55f + 0.45f * (1 - speed));
            }
            // At 9 per second the kick fades from 1 to 0 in about 0.11 s; squaring it eases the
            // pointer back from up to 16 degrees, against the spin direction.
            _flick = Mathf.MoveTowards(_flick, 0f, dt * 9f);
            _pointer.localRotation = Quaternion.Euler(0, 0, -16f * _flickSign * _flick * _flick);

            // Running lights: the chase while it spins, the wink when it lands.
            bool winking = Time.time < _celebrateUntil;
            // Winking flashes all bulbs together, four times a second. Spinning lights every
            // fourth bulb, with the pattern stepping 6 + 24 × speed times a second. Idle,
            // alternate bulbs swap 1.6 times a second. Materials are assigned only when they
            // change.
            for (int i = 0; i < _bulbs.Length; i++)
            {
                bool lit;
                if (winking) lit = (Mathf.FloorToInt(Time.time * 8f) & 1) == 0;
                else if (Spinner.Active) lit = (i + Mathf.FloorToInt(Time.time * (6f + 24f * speed))) % 4 == 0;
                else lit = ((i + Mathf.FloorToInt(Time.time * 1.6f)) & 1) == 0;
                var m = lit ? _bulbOn : _bulbOff;
                if (_bulbs[i].sharedMaterial != m) _bulbs[i].sharedMaterial = m;
            }
            if (_lamp != null) _lamp.intensity = winking ? ((Mathf.FloorToInt(Time.time * 8f) & 1) == 0 ? 1800f : 500f) : 700f;

            // The round the prompt should show: the host's while it can be asked,
            // otherwise whatever was last heard about.
            var view = Net.IsHost ? Host.MakeView() : View.Current;
            // A null reason means the spin is allowed; otherwise it becomes the disabled hover
            // text.
            string why = Host.WhyNot(view);
            int now = Host.Stake(view);
            if (_trigger != null)
            {
                _trigger.interactable = why == null;
                _trigger.hoverTip = $"Spin for {now} credits : [E]";
                _trigger.disabledHoverTip = why ?? "";
            }

            // Priority runs: spinning, a result under 9 seconds old, the spin offer, closed, no
            // spins left, quota not met (reasons starting "Meet"), then the minimum stake.
            string status;
            if (Spinner.Active) status = "SPINNING...";
            else if (_result != null && Time.time < _resultUntil) status = _result;
            else if (why == null) status = $"SPIN FOR ${now}";
            else if (!view.Enabled) status = "CLOSED";
            else if (view.SpinsLeft <= 0) status = "SEE YOU NEXT QUOTA";
            else if (why.StartsWith("Meet")) status = "MEET QUOTA TO SPIN";
            else status = $"STAKE ${view.MinStake} TO SPIN";
            SetStatus(status);

            // Late joiners, and anyone who missed a heartbeat, get the state again.
            if (Net.IsHost && (_viewTimer -= dt) <= 0f)
            {
                _viewTimer = 4f;
                Net.SendView(null);
            }
        }

        /// <summary>
        /// The status mesh is rebuilt only when the text changes, and never when no text materials
        /// were made.
        /// </summary>
        static void SetStatus(string s)
        {
            if (_status == null || s == _statusText) return;
            _statusText = s;
            Art.Text(_status, s, 0.15f, 1.75f);
        }

        /// <summary>
        /// Volume is scaled by the configured Volume; nothing plays without audio source or clip.
        /// </summary>
        static void Play(AudioClip clip, float vol)
        {
            if (_audio == null || clip == null) return;
            _audio.PlayOneShot(clip, vol * Plugin.Volume.Value);
        }

        // ---- outcomes from the network -----------------------------------

        internal static void OnSpinStart(SpinMsg s)
        {
            // Jumps to the start angle and clears the last result, so the sign shows SPINNING
            // while Spinner runs.
            Angle = s.From;
            _result = null;
            _flickSign = s.To >= s.From ? 1f : -1f;
            if (_audio != null) { _audio.pitch = 1f; Play(Art.Spin, 0.9f); }
            // The tip needs a standing wheel and a spinner name; a positive stake is quoted.
            if (Root != null && !string.IsNullOrEmpty(s.Who))
                Tip($"{s.Who} spins the wheel", s.Stake > 0 ? $"Stake: {s.Stake} credits." : "No stake.");
        }

        internal static void OnSpinEnd(SpinMsg s)
        {
            // Lands on the message's end angle. net is payout minus stake: a 200 stake on x2
            // paying 400 logs "+200".
            Angle = s.To;
            if (_audio != null) _audio.pitch = 1f;
            int net = s.Payout - s.Stake;

            string msg;
            switch (s.Kind)
            {
                case Kind.Jackpot:
                    _result = $"JACKPOT! +${s.Payout}";
                    msg = $"JACKPOT! The Company pays {s.Payout} credits."; Play(Art.Jackpot, 1f); Play(Art.Coins, 0.8f); break;
                case Kind.Double:
                    _result = $"x2! +${s.Payout}";
                    msg = $"x2: the Company pays {s.Payout} credits."; Play(Art.Win, 1f); Play(Art.Coins, 0.7f); break;
                case Kind.Even:
                    _result = $"EVEN: ${s.Payout} BACK";
                    msg = $"Even: the stake of {s.Payout} credits comes back."; Play(Art.Even, 0.9f); break;
                case Kind.Half:
                    _result = $"HALF: ${s.Payout} BACK";
                    msg = $"Half: {s.Payout} of the {s.Stake} credits come back."; Play(Art.Lose, 0.9f); break;
                case Kind.Bust:
                    _result = $"BUST! -${s.Stake}";
                    msg = $"Bust: the Company keeps the {s.Stake} credits."; Play(Art.Bust, 1f); break;
                case Kind.Item:
                    if (string.IsNullOrEmpty(s.ItemName))
                    { _result = $"NO STOCK: ${s.Payout} BACK"; msg = "Free item, but nothing in stock: the stake comes back."; Play(Art.Even, 0.9f); }
                    else
                    { _result = "FREE: " + s.ItemName.ToUpperInvariant(); msg = $"Free item: a {s.ItemName}, dropped by the wheel."; Play(Art.Win, 1f); }
                    break;
                case Kind.Sale:
                    _result = $"SALE: {s.SalePercent}% OFF";
                    msg = $"Store sale: {s.SalePercent}% off everything today and tomorrow."; Play(Art.Win, 1f); break;
                // Any other kind, Scare included, counts as the Company's anger and keeps the
                // stake.
                default:
                    _result = "THE COMPANY IS ANGRY";
                    msg = "The Company didn't like that. It keeps the stake."; Scare(s.Growl); break;
            }
            if (s.Test) msg += " (test spin)";

            // The result text holds the sign for 9 seconds.
            _resultUntil = Time.time + 9f;
            // Good outcomes wink for 2.5 seconds and throw 45 pieces per colour, 90 on a jackpot:
            // 135 or 270 with all three colours.
            if (Outcomes.Good(s.Kind))
            {
                _celebrateUntil = Time.time + 2.5f;
                int n = s.Kind == Kind.Jackpot ? 90 : 45;
                foreach (var c in _confetti) if (c != null) c.Emit(n);
            }
            // The label is found by the kind's integer value.
            Plugin.Log.LogInfo($"Quota Roulette: landed on {Outcomes.Labels[(int)s.Kind]} (net {net:+0;-0;0}).");
            // Bust and Scare show the tip in warning style.
            Tip("Quota Roulette", msg, s.Kind == Kind.Bust || s.Kind == Kind.Scare);
        }

        /// <summary>The desk's own growl when asked for and available; otherwise
        /// the bust sound and a camera shake.</summary>
        static void Scare(bool growl)
        {
            // The growl needs a desk whose current mood has attack sounds; if MakeLoudNoise
            // throws, the warning is logged and the bust sound with a big camera shake plays
            // instead.
            var desk = UnityEngine.Object.FindObjectOfType<DepositItemsDesk>();
            if (growl && desk != null && desk.currentMood != null
                && desk.currentMood.attackSFX != null && desk.currentMood.attackSFX.Length != 0)
            {
                try { desk.MakeLoudNoise(2); return; }
                catch (Exception e) { Plugin.Log.LogWarning("Quota Roulette: growl: " + e.Message); }
            }
            Play(Art.Bust, 1f);
            if (HUDManager.Instance != null) HUDManager.Instance.ShakeCamera(ScreenShakeType.Big);
        }

        /// <summary>
        /// Shows the refusal reason, if any, as a tip.
        /// </summary>
        internal static void Refused(string why)
        {
            if (!string.IsNullOrEmpty(why)) Tip("Quota Roulette", why);
        }

        /// <summary>
        /// Silently skipped when there is no HUD; exceptions from the popup are swallowed.
        /// </summary>
        static void Tip(string head, string body, bool warn = false)
        {
            // The game's own tip popup.
            if (HUDManager.Instance == null) return;
            try { HUDManager.Instance.DisplayTip(head, body, warn); }
            catch (Exception) { }
        }
    }
}
