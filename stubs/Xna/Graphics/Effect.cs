// Stand-in for XNA 3.1 (renderer stand-in): effects, their parameters, techniques and passes, written from the project's calls; values set are kept and read back, nothing is drawn.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// The compiled code is a placeholder and is not read: every parameter and technique the code
    /// asks for exists, made on its first lookup, and each technique has one pass.
    /// </summary>
    public class Effect : GraphicsResource
    {
        /// <summary>
        /// Unlike XNA, which returns null for a parameter name or semantic the effect does not
        /// declare, this stub's parameter lookups never return null.
        /// </summary>
        private EffectParameterCollection m_Parameters = new EffectParameterCollection();
        private EffectTechniqueCollection m_Techniques = new EffectTechniqueCollection();
        private EffectTechnique m_CurrentTechnique;

        /// <summary>
        /// XNA compiles or loads effectCode here and throws on code it cannot use; this stub
        /// ignores effectCode, options and pool, so any bytes, or null, make an effect.
        /// </summary>
        public Effect(GraphicsDevice graphicsDevice, byte[] effectCode, CompilerOptions options, EffectPool pool)
            : base(graphicsDevice)
        {
        }

        public EffectParameterCollection Parameters
        {
            get { return m_Parameters; }
        }

        public EffectTechniqueCollection Techniques
        {
            get { return m_Techniques; }
        }

        /// <summary>
        /// The first technique until another is set, as in XNA.
        /// </summary>
        public EffectTechnique CurrentTechnique
        {
            get
            {
                if (m_CurrentTechnique == null)
                    m_CurrentTechnique = m_Techniques[0];
                return m_CurrentTechnique;
            }
            set { m_CurrentTechnique = value; }
        }

        /// <summary>
        /// Begin and End do nothing here, where XNA applies the current technique's device states.
        /// </summary>
        public void Begin()
        {
        }

        public void Begin(SaveStateMode saveStateMode)
        {
        }

        public void End()
        {
        }

        /// <summary>
        /// The copy has its own parameters holding the same values, the same techniques and the
        /// same current technique.
        /// </summary>
        public virtual Effect Clone(GraphicsDevice device)
        {
            Effect clone = new Effect(device, null, CompilerOptions.None, null);
            clone.m_Parameters = m_Parameters.Clone();
            clone.m_Techniques = m_Techniques.Clone();
            if (m_CurrentTechnique != null)
                clone.m_CurrentTechnique = clone.m_Techniques[m_Techniques.IndexOf(m_CurrentTechnique)];
            return clone;
        }
    }

    public sealed class EffectPool : System.IDisposable
    {
        public void Dispose()
        {
        }
    }

    public sealed class EffectParameter
    {
        private object m_Value;

        internal EffectParameter(object value)
        {
            m_Value = value;
        }

        internal object Value
        {
            get { return m_Value; }
        }

        public Vector3 GetValueVector3()
        {
            return m_Value == null ? new Vector3() : (Vector3)m_Value;
        }

        public Vector4 GetValueVector4()
        {
            return m_Value == null ? new Vector4() : (Vector4)m_Value;
        }

        public Matrix GetValueMatrix()
        {
            return m_Value == null ? new Matrix() : (Matrix)m_Value;
        }

        public Texture2D GetValueTexture2D()
        {
            return m_Value as Texture2D;
        }

        public void SetValue(bool value) { m_Value = value; }
        public void SetValue(int value) { m_Value = value; }
        public void SetValue(float value) { m_Value = value; }
        public void SetValue(float[] value) { m_Value = value.Clone(); }
        public void SetValue(Vector2 value) { m_Value = value; }
        public void SetValue(Vector2[] value) { m_Value = value.Clone(); }
        public void SetValue(Vector3 value) { m_Value = value; }
        public void SetValue(Vector4 value) { m_Value = value; }
        public void SetValue(Vector4[] value) { m_Value = value.Clone(); }
        public void SetValue(Matrix value) { m_Value = value; }
        public void SetValue(Matrix[] value) { m_Value = value.Clone(); }
        public void SetValue(Texture value) { m_Value = value; }
    }

    /// <summary>
    /// Parameters are found by name or by semantic; one not yet known is made on its lookup.
    /// </summary>
    public sealed class EffectParameterCollection : IEnumerable<EffectParameter>
    {
        private Dictionary<string, EffectParameter> m_ByName = new Dictionary<string, EffectParameter>();
        private Dictionary<string, EffectParameter> m_BySemantic = new Dictionary<string, EffectParameter>();

        internal EffectParameterCollection()
        {
        }

        public EffectParameter this[string name]
        {
            get { return Find(m_ByName, name); }
        }

        public EffectParameter GetParameterBySemantic(string semantic)
        {
            return Find(m_BySemantic, semantic);
        }

        private static EffectParameter Find(Dictionary<string, EffectParameter> parameters, string key)
        {
            EffectParameter parameter;
            if (!parameters.TryGetValue(key, out parameter))
                parameters[key] = parameter = new EffectParameter(null);
            return parameter;
        }

        internal EffectParameterCollection Clone()
        {
            EffectParameterCollection clone = new EffectParameterCollection();
            foreach (KeyValuePair<string, EffectParameter> pair in m_ByName)
                clone.m_ByName[pair.Key] = new EffectParameter(pair.Value.Value);
            foreach (KeyValuePair<string, EffectParameter> pair in m_BySemantic)
                clone.m_BySemantic[pair.Key] = new EffectParameter(pair.Value.Value);
            return clone;
        }

        public IEnumerator<EffectParameter> GetEnumerator()
        {
            foreach (EffectParameter parameter in m_ByName.Values)
                yield return parameter;
            foreach (EffectParameter parameter in m_BySemantic.Values)
                yield return parameter;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class EffectTechnique
    {
        private string m_Name;
        private EffectPassCollection m_Passes = new EffectPassCollection();

        internal EffectTechnique(string name)
        {
            m_Name = name;
        }

        internal string Name
        {
            get { return m_Name; }
        }

        public EffectPassCollection Passes
        {
            get { return m_Passes; }
        }
    }

    /// <summary>
    /// Techniques are found by name or index; one not yet known is made on its lookup (by index,
    /// unnamed ones are added up to it).
    /// </summary>
    public sealed class EffectTechniqueCollection : IEnumerable<EffectTechnique>
    {
        private List<EffectTechnique> m_Techniques = new List<EffectTechnique>();

        internal EffectTechniqueCollection()
        {
        }

        /// <summary>
        /// XNA throws for an index past its techniques; this stub adds unnamed techniques up to the
        /// index instead.
        /// </summary>
        public EffectTechnique this[int index]
        {
            get
            {
                while (m_Techniques.Count <= index)
                    m_Techniques.Add(new EffectTechnique(null));
                return m_Techniques[index];
            }
        }

        /// <summary>
        /// XNA returns null for a technique name the effect does not declare; this stub adds one
        /// with that name.
        /// </summary>
        public EffectTechnique this[string name]
        {
            get
            {
                EffectTechnique technique = m_Techniques.Find(delegate(EffectTechnique t) { return t.Name == name; });
                if (technique == null)
                    m_Techniques.Add(technique = new EffectTechnique(name));
                return technique;
            }
        }

        internal int IndexOf(EffectTechnique technique)
        {
            return m_Techniques.IndexOf(technique);
        }

        internal EffectTechniqueCollection Clone()
        {
            EffectTechniqueCollection clone = new EffectTechniqueCollection();
            foreach (EffectTechnique technique in m_Techniques)
                clone.m_Techniques.Add(new EffectTechnique(technique.Name));
            return clone;
        }

        public IEnumerator<EffectTechnique> GetEnumerator()
        {
            return m_Techniques.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class EffectPass
    {
        internal EffectPass()
        {
        }

        public void Begin()
        {
        }

        public void End()
        {
        }
    }

    public sealed class EffectPassCollection : IEnumerable<EffectPass>
    {
        /// <summary>
        /// Every technique has exactly one pass here, whereas XNA gives each technique as many
        /// passes as its effect code declares.
        /// </summary>
        private EffectPass[] m_Passes = new EffectPass[] { new EffectPass() };

        internal EffectPassCollection()
        {
        }

        public int Count
        {
            get { return m_Passes.Length; }
        }

        public EffectPass this[int index]
        {
            get { return m_Passes[index]; }
        }

        public IEnumerator<EffectPass> GetEnumerator()
        {
            return ((IEnumerable<EffectPass>)m_Passes).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
