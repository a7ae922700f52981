// Stand-in for XNA 3.1 Effect, EffectParameter(+Collection), EffectTechnique(+Collection) and EffectPass(+Collection): parameters read from the effect source's declarations keep the values set; Begin/End do nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Effect : GraphicsResource
    {
        // a top-level declaration: modifiers, type, name, optional [length]
        static readonly Regex Declaration = new Regex(@"^((?:\w+\s+)*?)(\w+)\s+(\w+)\s*(?:\[\s*(\d+)\s*\])?\s*(?:[:=]|$)", RegexOptions.Singleline);
        static readonly HashSet<string> NotParameters = new HashSet<string> { "static", "typedef", "struct" };

        readonly EffectTechniqueCollection _techniques = new EffectTechniqueCollection(new EffectTechnique());

        Effect(List<EffectParameter> parameters)
        {
            Parameters = new EffectParameterCollection(parameters);
            CurrentTechnique = _techniques[0];
        }

        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechniqueCollection Techniques { get { return _techniques; } }
        public EffectTechnique CurrentTechnique { get; private set; }

        public void Begin()
        {
        }

        public void End()
        {
        }

        /// <summary>
        /// Reads the parameters of an HLSL effect source: every global declaration outside
        /// functions, structs and techniques, e.g. "float4x4 World;" or "float SampleWeights[15];"
        /// (static globals are not parameters). The effect has one technique of one pass.
        /// </summary>
        internal static Effect Read(string path)
        {
            List<EffectParameter> parameters = new List<EffectParameter>();
            foreach (string statement in TopLevelStatements(StripComments(File.ReadAllText(path))))
            {
                Match m = Declaration.Match(statement);
                if (!m.Success)
                    continue;
                string[] modifiers = m.Groups[1].Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (Array.Exists(modifiers, NotParameters.Contains) || NotParameters.Contains(m.Groups[2].Value))
                    continue;
                int length = m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : 0;
                parameters.Add(new EffectParameter(m.Groups[3].Value, length));
            }
            return new Effect(parameters);
        }

        static string StripComments(string source)
        {
            return Regex.Replace(source, @"/\*.*?\*/|//[^\n]*|^\s*#[^\n]*", " ", RegexOptions.Singleline | RegexOptions.Multiline);
        }

        /// <summary>
        /// The statements at the outermost level, with the contents of blocks and annotations
        /// left out; a block that ends a function, struct or technique drops that statement.
        /// </summary>
        static IEnumerable<string> TopLevelStatements(string source)
        {
            StringBuilder statement = new StringBuilder();
            int braces = 0;
            bool annotation = false;
            foreach (char c in source)
            {
                if (annotation)
                {
                    annotation = c != '>';
                }
                else if (c == '{')
                {
                    braces++;
                }
                else if (c == '}' && braces > 0)
                {
                    string text = statement.ToString();
                    if (--braces == 0 && (text.Contains("(") || Regex.IsMatch(text, @"^\s*(struct|technique\w*)\b")))
                        statement.Clear();
                }
                else if (braces > 0)
                {
                }
                else if (c == ';')
                {
                    yield return statement.ToString().Trim();
                    statement.Clear();
                }
                else
                {
                    // "<" after a name without "=" opens an annotation, e.g. float x < string UIName = "x"; > = 1;
                    annotation = c == '<' && !statement.ToString().Contains("=");
                    statement.Append(annotation ? ' ' : c);
                }
            }
        }
    }

    public sealed class EffectParameter
    {
        internal EffectParameter(string name, int elementCount)
        {
            Name = name;
            List<EffectParameter> elements = new List<EffectParameter>();
            for (int i = 0; i < elementCount; i++)
                elements.Add(new EffectParameter(name + "[" + i + "]", 0));
            Elements = new EffectParameterCollection(elements);
        }

        internal string Name { get; private set; }
        // the elements of an array parameter (none otherwise)
        public EffectParameterCollection Elements { get; private set; }
        // the value last set (arrays are copied, as a set uploads them)
        internal object Value { get; private set; }

        public void SetValue(float value)
        {
            Value = value;
        }

        public void SetValue(int value)
        {
            Value = value;
        }

        public void SetValue(Vector2 value)
        {
            Value = value;
        }

        public void SetValue(Vector3 value)
        {
            Value = value;
        }

        public void SetValue(Vector4 value)
        {
            Value = value;
        }

        public void SetValue(Matrix value)
        {
            Value = value;
        }

        public void SetValue(Texture value)
        {
            Value = value;
        }

        public void SetValue(float[] value)
        {
            Value = value.Clone();
        }

        public void SetValue(Vector2[] value)
        {
            Value = value.Clone();
        }
    }

    public sealed class EffectParameterCollection
    {
        readonly List<EffectParameter> _parameters;

        internal EffectParameterCollection(List<EffectParameter> parameters)
        {
            _parameters = parameters;
        }

        public int Count { get { return _parameters.Count; } }

        // null for a name the effect does not declare
        public EffectParameter this[string name] { get { return _parameters.Find(p => p.Name == name); } }
    }

    public sealed class EffectTechnique
    {
        readonly EffectPassCollection _passes = new EffectPassCollection(new EffectPass());

        internal EffectTechnique()
        {
        }

        public EffectPassCollection Passes { get { return _passes; } }
    }

    public sealed class EffectTechniqueCollection
    {
        readonly EffectTechnique[] _techniques;

        internal EffectTechniqueCollection(params EffectTechnique[] techniques)
        {
            _techniques = techniques;
        }

        public EffectTechnique this[int index] { get { return _techniques[index]; } }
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

    public sealed class EffectPassCollection
    {
        readonly EffectPass[] _passes;

        internal EffectPassCollection(params EffectPass[] passes)
        {
            _passes = passes;
        }

        public EffectPass this[int index] { get { return _passes[index]; } }
    }
}
