/*
 * Game component that loads a model by asset name at construction, computes a bounding box from
 * its vertex data, and draws every mesh through BasicEffect. The drawing uses the node's scale,
 * rotation, World and Position, plus the View and Projection that callers set on its public
 * fields. Update does nothing, so outside code must write those fields before Draw.
 * DrawBoundingBox is an empty hook that runs after the meshes, for subclasses to override.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XNA4ModelAnimation
{
    public class ModelNode : DrawableGameComponent
    {
        private Model model;
        private string name;
        public Vector3 Position;
        public Vector3 Scale;
        public Quaternion Rotation;
        public Matrix World = Matrix.Identity;
        public Matrix View;
        public Matrix Projection;
        private BoundingBox volume;

        public ModelNode(Game game, string modelAssetName)
            : this(game, modelAssetName, Vector3.Zero, Vector3.One, Quaternion.Identity)
        {
        }

        public ModelNode(Game game, string modelAssetName, Vector3 position, Vector3 scale, Quaternion rotate)
            : base(game)
        {
            name = modelAssetName;

            // The model is loaded only when a content manager exists and the name is non-empty;
            // otherwise model stays null and Draw does nothing.
            if (game.Content != null && model == null && name != string.Empty)
                model = game.Content.Load<Model>(name);

            Position = position;
            Scale = scale;

            Rotation = rotate;

            // The box is computed once, while World is still Identity, and ignores position, scale
            // and rotation; nothing shown recomputes it.
            volume = UpdateBoundingBox();
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
        }

        protected BoundingBox UpdateBoundingBox()
        {
            // Starting min at float.MaxValue and max at float.MinValue lets the first vertex set
            // both; with no model the box stays inverted.
            var MIN = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var MAX = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            if (model == null)
                return new BoundingBox(MIN, MAX);
            foreach (ModelMesh mesh in model.Meshes)
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    int stride = part.VertexBuffer.VertexDeclaration.VertexStride;
                    int dataSize = part.NumVertices * stride;
                    // Reads each part's vertex buffer as raw floats and steps one stride at a
                    // time, taking the first three floats of each vertex as its position; a
                    // 32-byte stride advances 8 floats.
                    var asFloat = new float[dataSize / 4];
                    part.VertexBuffer.GetData(asFloat);
                    for (int i = 0; i < dataSize / 4; i += stride / 4)
                    {
                        var v = Vector3.Transform(new Vector3(asFloat[i], asFloat[i + 1], asFloat[i + 2]), World);
                        MIN = Vector3.Min(MIN, v);
                        MAX = Vector3.Max(MAX, v);
                    }
                }
            return new BoundingBox(MIN, MAX);
        }

        public override void Draw(GameTime gameTime)
        {
            if (model == null)
                return;
            foreach (ModelMesh mesh in model.Meshes)
            {
                // Applied in order scale, rotation, World, then translation by Position, because
                // XNA matrices multiply row vectors on the left.
                var world = Matrix.CreateScale(Scale) *
                            Matrix.CreateFromQuaternion(Rotation) *
                            World *
                            Matrix.CreateTranslation(Position);
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.Alpha = 1f; //amount of transparancy
                    effect.World = world;
                    effect.View = View;
                    effect.Projection = Projection;
                }
                mesh.Draw();
            }
            DrawBoundingBox();
        }

        public virtual void DrawBoundingBox()
        {
        }
    }
}
