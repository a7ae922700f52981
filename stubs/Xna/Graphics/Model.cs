// Stand-in for XNA 3.1 Model, ModelBone, ModelMesh, ModelMeshPart and their collections: no model geometry is ever read, so a model has no bones or meshes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class Model
    {
        /// <summary>
        /// Always empty: unlike a model loaded by XNA's content pipeline, this one has no bones and
        /// no meshes.
        /// </summary>
        internal Model()
        {
            Bones = new ModelBoneCollection(new List<ModelBone>());
            Meshes = new ModelMeshCollection(new List<ModelMesh>());
        }

        public ModelBoneCollection Bones { get; private set; }
        public ModelMeshCollection Meshes { get; private set; }

        /// <summary>
        /// Writes nothing into the array, whereas XNA fills it with each bone's absolute transform.
        /// </summary>
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            if (destinationBoneTransforms == null)
                throw new ArgumentNullException("destinationBoneTransforms");
            if (destinationBoneTransforms.Length < Bones.Count)
                throw new ArgumentOutOfRangeException("destinationBoneTransforms");
        }
    }

    public sealed class ModelBone
    {
        internal ModelBone()
        {
        }

        public int Index { get; internal set; }
    }

    public sealed class ModelBoneCollection : ReadOnlyCollection<ModelBone>
    {
        internal ModelBoneCollection(IList<ModelBone> bones) : base(bones)
        {
        }
    }

    public sealed class ModelMesh
    {
        internal ModelMesh()
        {
        }

        public string Name { get; internal set; }
        public ModelBone ParentBone { get; internal set; }
        public ModelMeshPartCollection MeshParts { get; internal set; }
        public ModelEffectCollection Effects { get; internal set; }
        public IndexBuffer IndexBuffer { get; internal set; }
        public VertexBuffer VertexBuffer { get; internal set; }

        /// <summary>
        /// Draws nothing; XNA's ModelMesh.Draw renders each mesh part with its effect.
        /// </summary>
        public void Draw()
        {
        }
    }

    public sealed class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
    {
        internal ModelMeshCollection(IList<ModelMesh> meshes) : base(meshes)
        {
        }

        public bool TryGetValue(string meshName, out ModelMesh value)
        {
            foreach (ModelMesh mesh in this)
            {
                if (mesh.Name == meshName)
                {
                    value = mesh;
                    return true;
                }
            }
            value = null;
            return false;
        }
    }

    public sealed class ModelMeshPart
    {
        internal ModelMeshPart()
        {
        }

        public Effect Effect { get; internal set; }
        public VertexDeclaration VertexDeclaration { get; internal set; }
        public int BaseVertex { get; internal set; }
        public int NumVertices { get; internal set; }
        public int PrimitiveCount { get; internal set; }
        public int StartIndex { get; internal set; }
        public int StreamOffset { get; internal set; }
        public int VertexStride { get; internal set; }
        public object Tag { get; set; }
    }

    public sealed class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
    {
        internal ModelMeshPartCollection(IList<ModelMeshPart> parts) : base(parts)
        {
        }
    }

    public sealed class ModelEffectCollection : ReadOnlyCollection<Effect>
    {
        internal ModelEffectCollection(IList<Effect> effects) : base(effects)
        {
        }
    }
}
