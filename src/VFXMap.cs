/*
 * Writes diagnostic descriptions of particle-effect prefabs from SideLoader's VFX cache to the
 * plugin log. TryOnce is meant to be called repeatedly until the subject prefab can be fetched.
 * Once it can, TryOnce logs the Ember colour from a status effect's FXPrefab, then a detailed
 * per-transform report of the subject, then a one-line child listing for each extra prefab. The
 * static flags _done and _gaveUp end all later calls. Report builds its output from the formatting
 * helpers further down.
 */
using System;
using System.Text;
using UnityEngine;
using SideLoader;

namespace RunicBarrier
{
    // ---------------------------------------------------------------------
    // VFXMap
    //
    // Logs the hierarchy of one VFXSystem: every child with its local position,
    // scale, components, particle settings, renderer, material and light.
    //
    // It also finds the "Ember" child under the RunicBarrier status effect's
    // FXPrefab and logs its start colour and material colours.
    // ---------------------------------------------------------------------
    internal static class VFXMap
    {
        /// <summary>
        /// The only prefab whose availability TryOnce waits for, and the only one given the full
        /// per-transform report.
        /// </summary>
        private const SL_PlayVFX.VFXPrefabs SUBJECT = SL_PlayVFX.VFXPrefabs.B04_Lion_RunicBlockVFX;

        /// <summary>
        /// Looked up only after SUBJECT has resolved, in this order; a missing entry is logged as
        /// NOT IN CACHE rather than retried.
        /// </summary>
        private static readonly SL_PlayVFX.VFXPrefabs[] AlsoSummarise =
        {
            (SL_PlayVFX.VFXPrefabs)96,
            (SL_PlayVFX.VFXPrefabs)102,
            (SL_PlayVFX.VFXPrefabs)98,
            (SL_PlayVFX.VFXPrefabs)100,
            (SL_PlayVFX.VFXPrefabs)97,
            (SL_PlayVFX.VFXPrefabs)99,
            (SL_PlayVFX.VFXPrefabs)101
        };

        // The status effect whose FXPrefab holds the "Ember" child.
        private const string EMBER_SOURCE_STATUS = "RunicBarrier";
        /// <summary>
        /// Compared with exact, case-sensitive string equality against each child's name.
        /// </summary>
        private const string EMBER = "Ember";

        /// <summary>
        /// Counts calls to TryOnce, not time: if the 15th call still finds no prefab, that call
        /// gives up.
        /// </summary>
        private const int MAX_ATTEMPTS = 15;

        /// <summary>
        /// Neither flag is ever reset, so after either is set TryOnce does nothing for the rest of
        /// the process.
        /// </summary>
        private static bool _done;
        private static int  _attempts;
        private static bool _gaveUp;

        // Polled until the prefab is available, then reports once.
        internal static void TryOnce()
        {
            if (_done || _gaveUp) return;
            // Counted before the fetch so that a failing call moves toward the limit.
            _attempts++;

            try
            {
                GameObject wanted = Fetch(SUBJECT);
                if (wanted == null)
                {
                    if (_attempts >= MAX_ATTEMPTS)
                    {
                        _gaveUp = true;
                        RunicBarrierPlugin.Log.LogWarning("[RunicBarrier] vfx map gave up: " + SUBJECT
                            + " never appeared in SideLoader's cache after " + _attempts + " attempts.");
                    }
                    // Leaving _done false lets the next call fetch again.
                    return;
                }

                // Reads a different prefab from SUBJECT and logs its own message when that prefab
                // is missing, so a missing status effect does not stop the reports that follow.
                ReportEmberColour();
                Report(SUBJECT.ToString(), wanted.transform);
                for (int i = 0; i < AlsoSummarise.Length; i++) Summarise(AlsoSummarise[i]);
                // Set only after every report has been written. An exception partway through goes
                // to the catch, leaving partial output and setting _gaveUp instead.
                _done = true;
            }
            catch (Exception e)
            {
                RunicBarrierPlugin.Log.LogError("[RunicBarrier] vfx map threw: " + e);
                // A throw ends polling for good instead of retrying on the next call.
                _gaveUp = true;
            }
        }

        // GetVfxSystem may throw while the prefab is not available yet; treat that as "not there".
        private static GameObject Fetch(SL_PlayVFX.VFXPrefabs which)
        {
            try { return SL_PlayVFX.GetVfxSystem(which); }
            catch (Exception) { return null; }
        }

        private static void ReportEmberColour()
        {
            StatusEffect status = ResourcesPrefabManager.Instance
                .GetStatusEffectPrefab(EMBER_SOURCE_STATUS);
            if (!status || !status.FXPrefab)
            {
                RunicBarrierPlugin.Log.LogMessage("[RunicBarrier] vfx map: could not read " + EMBER
                    + "'s colour - status '" + EMBER_SOURCE_STATUS + "' or its FXPrefab is missing.");
                return;
            }

            // Passing true includes inactive children, and the FXPrefab's own transform is in the
            // array too.
            Transform[] all = status.FXPrefab.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < all.Length; i++)
            {
                if (!all[i] || all[i].name != EMBER) continue;

                ParticleSystem ps = all[i].GetComponent<ParticleSystem>();
                if (!ps) continue;   // a child NAMED Ember without the particle system is not it

                Renderer rend = all[i].GetComponent<Renderer>();
                RunicBarrierPlugin.Log.LogMessage("[RunicBarrier] vfx map: THE AURA'S COLOUR,"
                    + " to match - " + EMBER + " startColor " + Describe(ps.main.startColor)
                    + (rend && rend.sharedMaterial
                        ? "\n    material '" + rend.sharedMaterial.name + "' shader "
                            + (rend.sharedMaterial.shader ? rend.sharedMaterial.shader.name : "(none)")
                            + MaterialColours(rend.sharedMaterial)
                        : ""));
                // Only the first matching child is reported; later children with the same name are
                // ignored.
                return;
            }
            // Also reached when children named Ember exist but none of them has a ParticleSystem.
            RunicBarrierPlugin.Log.LogMessage("[RunicBarrier] vfx map: no '" + EMBER + "' child under "
                + EMBER_SOURCE_STATUS + "'s FXPrefab.");
        }

        private static void Summarise(SL_PlayVFX.VFXPrefabs which)
        {
            GameObject go = Fetch(which);
            if (go == null) { RunicBarrierPlugin.Log.LogMessage("[RunicBarrier] vfx map, also: " + which + " NOT IN CACHE"); return; }
            // The array includes the root itself, so the count includes it while the name list
            // leaves it out: a root with children A and B logs "3 transform(s), children: A, B".
            // Deeper descendants are listed flat beside direct children.
            Transform[] all = go.GetComponentsInChildren<Transform>(true);
            string kids = "";
            for (int i = 0; i < all.Length; i++)
                if (all[i] && all[i] != go.transform) kids += (kids.Length > 0 ? ", " : "") + all[i].name;
            RunicBarrierPlugin.Log.LogMessage("[RunicBarrier] vfx map, also: " + which + " - " + all.Length + " transform(s)"
                + (kids.Length > 0 ? ", children: " + kids : ", no children"));
        }

        private static void Report(string label, Transform root)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[RunicBarrier] vfx map, " + label + ": root '" + root.name + "'");

            // The root comes first in this array, so the first line printed is "<root>".
            Transform[] all = root.GetComponentsInChildren<Transform>(true);
            sb.Append(", " + all.Length + " transform(s)");

            for (int i = 0; i < all.Length; i++)
            {
                Transform t = all[i];
                if (!t) continue;

                string path = PathOf(t, root);
                sb.Append("\n    " + (path.Length == 0 ? "<root>" : path));
                sb.Append(t.gameObject.activeSelf ? "" : " [INACTIVE]");
                sb.Append(" | localPos=" + t.localPosition.ToString("F2"));
                sb.Append(" | localScale=" + t.localScale.ToString("F2"));
                sb.Append("\n        components: " + Components(t));

                ParticleSystem ps = t.GetComponent<ParticleSystem>();
                if (ps)
                {
                    ParticleSystem.MainModule m = ps.main;
                    ParticleSystem.EmissionModule em = ps.emission;
                    // Only the .constant field of each MinMaxCurve is read, which gives the
                    // curve's value only when the curve's mode is Constant.
                    sb.Append("\n        particles: loop=" + m.loop + " duration=" + m.duration.ToString("F2")
                        + " lifetime=" + m.startLifetime.constant.ToString("F2")
                        + " startSize=" + m.startSize.constant.ToString("F2")
                        + " startSpeed=" + m.startSpeed.constant.ToString("F2")
                        + " max=" + m.maxParticles
                        + " rate=" + em.rateOverTimeMultiplier.ToString("F1")
                        + " bursts=" + em.burstCount
                        + " space=" + m.simulationSpace);
                    sb.Append("\n        startColor: " + Describe(m.startColor));
                }

                Renderer rend = t.GetComponent<Renderer>();
                if (rend)
                {
                    // The cast yields null for any other renderer type, so render mode and mesh
                    // are appended only for particle renderers.
                    ParticleSystemRenderer psr = rend as ParticleSystemRenderer;
                    sb.Append("\n        renderer: " + rend.GetType().Name + " enabled=" + rend.enabled);
                    if (psr != null) sb.Append(" renderMode=" + psr.renderMode + " mesh=" + (psr.mesh ? psr.mesh.name : "(none)"));
                    sb.Append("\n        material: " + (rend.sharedMaterial
                        ? "'" + rend.sharedMaterial.name + "' shader " + (rend.sharedMaterial.shader ? rend.sharedMaterial.shader.name : "(none)")
                          + " tex=" + TextureName(rend.sharedMaterial) + MaterialColours(rend.sharedMaterial)
                        : "(none)"));
                }

                Light lt = t.GetComponent<Light>();
                if (lt != null)
                    sb.Append("\n        light: " + lt.type + " colour=" + Hex(lt.color)
                        + " range=" + lt.range.ToString("F2") + " intensity=" + lt.intensity.ToString("F2"));
            }

            RunicBarrierPlugin.Log.LogMessage(sb.ToString());
        }

        private static string TextureName(Material m)
        {
            // Returns "(none)" when the property is absent, has no texture assigned, or the lookup
            // throws.
            try { if (m.HasProperty("_MainTex") && m.GetTexture("_MainTex")) return m.GetTexture("_MainTex").name; }
            catch (Exception) { }
            return "(none)";
        }

        // Lists whichever of the common colour properties the material carries.
        private static string MaterialColours(Material m)
        {
            // Keys the material lacks are skipped. Each found key adds its own leading newline, so
            // the result can be appended straight after other text, and it is empty if none match.
            string[] keys = { "_Color", "_TintColor", "_EmissionColor", "_RimColor", "_SpecColor" };
            string s = "";
            for (int i = 0; i < keys.Length; i++)
            {
                try
                {
                    if (!m.HasProperty(keys[i])) continue;
                    s += "\n            " + keys[i] + " = " + Hex(m.GetColor(keys[i]));
                }
                catch (Exception) { }
            }
            return s;
        }

        /// <summary>
        /// Actual colours are printed only for the Color and TwoColors modes. Gradient gives just
        /// its colour-key count, and TwoGradients gives only its name.
        /// </summary>
        private static string Describe(ParticleSystem.MinMaxGradient g)
        {
            switch (g.mode)
            {
                case ParticleSystemGradientMode.Color:     return "Color " + Hex(g.color);
                case ParticleSystemGradientMode.TwoColors: return "TwoColors " + Hex(g.colorMin) + " .. " + Hex(g.colorMax);
                case ParticleSystemGradientMode.Gradient:  return "Gradient (" + (g.gradient == null ? "null" : g.gradient.colorKeys.Length + " keys") + ")";
                case ParticleSystemGradientMode.TwoGradients: return "TwoGradients";
                default: return g.mode.ToString();
            }
        }

        private static string Hex(Color c)
        {
            // Channels are clamped to 0..1 before scaling, so HDR values print as FF while the raw
            // floats in parentheses keep the real figure: r=1.5 gives FF and "1.50", and r=0.5
            // gives 127.5, rounded to 128, printed as 80. Alpha appears only as a decimal.
            return "#" + Mathf.RoundToInt(Mathf.Clamp01(c.r) * 255f).ToString("X2")
                      + Mathf.RoundToInt(Mathf.Clamp01(c.g) * 255f).ToString("X2")
                      + Mathf.RoundToInt(Mathf.Clamp01(c.b) * 255f).ToString("X2")
                      + " a=" + c.a.ToString("F2") + " (" + c.r.ToString("F2") + "," + c.g.ToString("F2") + "," + c.b.ToString("F2") + ")";
        }

        private static string Components(Transform t)
        {
            // A component slot whose script cannot be loaded comes back null and is listed as
            // "(missing script)".
            Component[] comps = t.GetComponents<Component>();
            string s = "";
            bool charBound = false;
            bool nested = false;
            for (int i = 0; i < comps.Length; i++)
            {
                Component c = comps[i];
                string n = c ? c.GetType().Name : "(missing script)";
                if (n == "VFXParticlesOnRenderer" || n == "VFXParticlesOnVisuals" || n == "VFXParticlesOnTransform"
                    || n == "VFXParticlesOnChar" || n == "VFXPositionOnChar" || n == "VFXFollowCharBone")
                    charBound = true;
                // Flags a VFXSystem on any transform that has a parent, so one on a parentless
                // top-level object is not marked.
                if (n == "VFXSystem" && t.parent != null) nested = true;
                s += (s.Length > 0 ? ", " : "") + n;
            }
            // Markers are appended after the whole list, so a transform carrying several matching
            // components gets each marker only once.
            return s + (charBound ? "   <<< CHARBOUND" : "") + (nested ? "   <<< NESTED VFXSYSTEM" : "");
        }

        private static string PathOf(Transform t, Transform root)
        {
            // The empty string for the root is what Report prints as "<root>".
            if (t == root) return "";
            string path = t.name;
            // Walks upward and prepends each ancestor, stopping before root: for root R > A > B, B
            // gives "A/B". If t is not under root, the loop runs to the top and the full ancestry
            // is included.
            for (Transform p = t.parent; p != null && p != root; p = p.parent) path = p.name + "/" + path;
            return path;
        }
    }
}
