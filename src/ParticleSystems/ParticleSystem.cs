/*
 * Base of the particle systems. Particles live in a ring of MaxParticles vertices: AddParticle
 * writes at the free end, Update retires the oldest once they have lived their Duration, and
 * Draw hands the live ones to the "particles" effect as point sprites. The effect moves, sizes,
 * colours and fades each particle from its start position, velocity, random values and birth
 * time, so nothing is written back to a particle after it is added.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelnoVel.Lotus.ParticleSystems
{
    public abstract class ParticleSystem : IDisposable
    {
        private ParticleSettings _settings = new ParticleSettings();
        private ParticleVertex[] _particles;
        // live particles run from _firstActive up to (not including) _firstFree, wrapping around
        private int _firstActive;
        private int _firstFree;
        private float _currentTime;
        private Random _random = new Random();

        private Effect _effect;
        private Texture2D _texture;
        private VertexBuffer _vertexBuffer;
        private VertexDeclaration _vertexDecl;
        private Matrix _view = Matrix.Identity;
        private Matrix _projection = Matrix.Identity;

        protected ParticleSystem()
        {
            InitializeSettings(_settings);

            // one slot stays empty so that a full ring can be told from an empty one
            _particles = new ParticleVertex[_settings.MaxParticles + 1];

            GraphicsDevice graphics = GameMain.Instance.GraphicsDevice;
            _effect = GameMain.Instance.Assets.GetEffect("particles");
            _texture = GameMain.Instance.Assets.GetTexture(_settings.TextureName);
            _vertexBuffer = new VertexBuffer(graphics, typeof(ParticleVertex), _particles.Length, BufferUsage.WriteOnly);
            _vertexDecl = new VertexDeclaration(graphics, ParticleVertex.VertexElements);
        }

        protected abstract void InitializeSettings(ParticleSettings settings);

        public void Dispose()
        {
            if (_vertexBuffer != null)
            {
                _vertexBuffer.Dispose();
                _vertexBuffer = null;
            }
            if (_vertexDecl != null)
            {
                _vertexDecl.Dispose();
                _vertexDecl = null;
            }
        }

        /// <summary>
        /// Adds a particle at position moving with velocity plus the settings' random horizontal
        /// and vertical velocity. When the ring is full the particle is dropped.
        /// </summary>
        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            int nextFree = (_firstFree + 1) % _particles.Length;
            if (nextFree == _firstActive)
                return;

            float horizontalVelocity = MathHelper.Lerp(_settings.MinHorizontalVelocity, _settings.MaxHorizontalVelocity, (float)_random.NextDouble());
            double horizontalAngle = _random.NextDouble() * MathHelper.TwoPi;
            velocity.X += horizontalVelocity * (float)Math.Cos(horizontalAngle);
            velocity.Z += horizontalVelocity * (float)Math.Sin(horizontalAngle);
            velocity.Y += MathHelper.Lerp(_settings.MinVerticalVelocity, _settings.MaxVerticalVelocity, (float)_random.NextDouble());

            _particles[_firstFree].Position = position;
            _particles[_firstFree].Velocity = velocity;
            _particles[_firstFree].Random = new Color((byte)_random.Next(256), (byte)_random.Next(256), (byte)_random.Next(256), (byte)_random.Next(256));
            _particles[_firstFree].Time = _currentTime;
            _firstFree = nextFree;
        }

        public void Update(GameTime gameTime)
        {
            _currentTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            float duration = (float)_settings.Duration.TotalSeconds;
            while (_firstActive != _firstFree && _currentTime - _particles[_firstActive].Time >= duration)
            {
                _firstActive = (_firstActive + 1) % _particles.Length;
            }
        }

        /// <summary>
        /// Removes every particle.
        /// </summary>
        public void Reset()
        {
            _firstActive = _firstFree;
        }

        public void SetCamera(Matrix view, Matrix projection)
        {
            _view = view;
            _projection = projection;
        }

        public void Draw(GameTime gameTime)
        {
            if (_firstActive == _firstFree || _effect == null)
                return;

            GraphicsDevice graphics = GameMain.Instance.GraphicsDevice;
            EffectParameterCollection parameters = _effect.Parameters;
            parameters["View"].SetValue(_view);
            parameters["Projection"].SetValue(_projection);
            parameters["ViewportHeight"].SetValue(graphics.Viewport.Height);
            parameters["CurrentTime"].SetValue(_currentTime);
            parameters["Duration"].SetValue((float)_settings.Duration.TotalSeconds);
            parameters["DurationRandomness"].SetValue(_settings.DurationRandomness);
            parameters["Gravity"].SetValue(_settings.Gravity);
            parameters["EndVelocity"].SetValue(_settings.EndVelocity);
            parameters["MinColor"].SetValue(_settings.MinColor.ToVector4());
            parameters["MaxColor"].SetValue(_settings.MaxColor.ToVector4());
            parameters["RotateSpeed"].SetValue(new Vector2(_settings.MinRotateSpeed, _settings.MaxRotateSpeed));
            parameters["StartSize"].SetValue(new Vector2(_settings.MinStartSize, _settings.MaxStartSize));
            parameters["EndSize"].SetValue(new Vector2(_settings.MinEndSize, _settings.MaxEndSize));
            parameters["Texture"].SetValue(_texture);

            _vertexBuffer.SetData(_particles);
            graphics.VertexDeclaration = _vertexDecl;
            graphics.Vertices[0].SetSource(_vertexBuffer, 0, ParticleVertex.SizeInBytes);

            graphics.RenderState.PointSpriteEnable = true;
            graphics.RenderState.AlphaBlendEnable = true;
            graphics.RenderState.SourceBlend = _settings.SourceBlend;
            graphics.RenderState.DestinationBlend = _settings.DestinationBlend;
            graphics.RenderState.DepthBufferWriteEnable = false;

            _effect.Begin();
            _effect.CurrentTechnique.Passes[0].Begin();
            if (_firstActive < _firstFree)
            {
                graphics.DrawPrimitives(PrimitiveType.PointList, _firstActive, _firstFree - _firstActive);
            }
            else
            {
                // the live particles wrap around the end of the ring
                graphics.DrawPrimitives(PrimitiveType.PointList, _firstActive, _particles.Length - _firstActive);
                if (_firstFree > 0)
                    graphics.DrawPrimitives(PrimitiveType.PointList, 0, _firstFree);
            }
            _effect.CurrentTechnique.Passes[0].End();
            _effect.End();

            graphics.RenderState.PointSpriteEnable = false;
            graphics.RenderState.DepthBufferWriteEnable = true;
        }
    }
}
