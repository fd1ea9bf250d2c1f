/*
 * Simulates and draws a field of snowflakes, each a spinning square whose drift depends on its
 * tilt and on the added forces. The constructor sizes vertex and index arrays for the particle
 * count and scatters the flakes at random. Each Update rebuilds every flake's four corners from
 * its rotation and position, then moves and spins it. Draw uploads those corners into new GPU
 * buffers and renders them into the given target, so Update must run first or every corner sits at
 * the origin.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ParticleSystems
{
	public class SnowParticleSystem : BaseParticleSystem
	{
		#region Member Variables
		private Effect _FlakeMaterial;
		private GraphicsDevice _Device;

		/// <summary>
		/// Multiplies every positional and rotational step; 1 gives the base rates.
		/// </summary>
		private float _OverallSpeed = 1.0f;

		private VertexPositionTexture[] _Vertices;
		private int[] _Indices;

		private VertexBuffer _VertexBuffer;
		private IndexBuffer _IndexBuffer;
		private VertexDeclaration _VertexDeclaration;

		/// <summary>
		/// Corners of a 2×2 square in the XY plane centred on the origin, in winding order; Update
		/// transforms them for each flake.
		/// </summary>
		private Vector3[] _UnitQuad;
		#endregion

		#region Constructors
		/// <summary>
		/// Gravity 0.2 scales the tilt-driven drift and 0.01 is the constant sink per step. The
		/// base constructor runs first, so _NumParticles is already set when the arrays are sized.
		/// </summary>
		public SnowParticleSystem( Effect FlakeMaterial, int NumParticles, GraphicsDevice Device )
			: base( 0.2f, 0.01f, NumParticles )
		{
			_FlakeMaterial = FlakeMaterial;
			_Device = Device;

			InitializeUnitQuad();

			InitializeVertices();
			InitializeIndices();
			InitializeFlakes();
		}
		#endregion

		#region Methods
		private void InitializeUnitQuad()
		{
			_UnitQuad = new Vector3[4];
			_UnitQuad[0] = new Vector3( -1, -1, 0 );
			_UnitQuad[1] = new Vector3( 1, -1, 0 );
			_UnitQuad[2] = new Vector3( 1, 1, 0 );
			_UnitQuad[3] = new Vector3( -1, 1, 0 );
		}

		private void InitializeVertices()
		{
			// Flake k owns entries 4k to 4k+3.
			_Vertices = new VertexPositionTexture[_NumParticles * 4];
		}

		private void InitializeIndices()
		{
			//six indices per particle, 2 triangles per particle
			_Indices = new int[_NumParticles * 6];

			int Index = 0;
			// For flake 1 (Quad 4) the loop writes indices 6 to 11 as 4,5,6 and 4,6,7, splitting
			// the square along its 0–2 diagonal.
			for ( int Quad = 0; Quad < _NumParticles * 4; Quad += 4 )
			{
				_Indices[Index] = Quad;
				_Indices[Index + 1] = Quad + 1;
				_Indices[Index + 2] = Quad + 2;

				_Indices[Index + 3] = Quad;
				_Indices[Index + 4] = Quad + 2;
				_Indices[Index + 5] = Quad + 3;

				Index += 6;
			}
		}

		private void InitializeFlakes()
		{
			Vector3 Position;
			Vector3 RotationalAngles;
			Vector3 RotationalSpeed;

			float X;
			float Y;
			float Z;

			Random Rand = new Random();

			for ( int Index = 0; Index < _NumParticles; Index++ )
			{
				//Create a random particle position around the origin
				X = ( ( (float)Rand.NextDouble() * 2 ) - 1 ) * 200 + ( 0.0f );
				Y = ( ( (float)Rand.NextDouble() * 2 ) - 1 ) * 150 + ( 0.0f );
				Z = ( ( (float)Rand.NextDouble() * 2 ) - 1 ) * 100 + ( -100.0f );
				// The three draws give X in [-200,200), Y in [-150,150) and Z in [-200,0).
				Position = new Vector3( X, Y, Z );

				//Randomize initial rotation angle around every axis
				X = (float)Rand.NextDouble() * MathHelper.Pi;
				Y = (float)Rand.NextDouble() * MathHelper.Pi;
				Z = (float)Rand.NextDouble() * MathHelper.Pi;
				// Each starting angle lies in [0, π).
				RotationalAngles = new Vector3( X, Y, Z );

				//Randomize rotation speed around every axis
				X = ( (float)Rand.NextDouble() * 0.05f ) + 0.01f;
				Y = ( (float)Rand.NextDouble() * 0.05f ) + 0.01f;
				Z = ( (float)Rand.NextDouble() * 0.05f ) + 0.01f;
				// Each speed lies in [0.01, 0.06) before Update applies _OverallSpeed and the wind
				// and tilt factors.
				RotationalSpeed = new Vector3( X, Y, Z );

				SnowParticle Particle = new SnowParticle( Position, RotationalAngles, RotationalSpeed );
				// Flakes are added in index order, so flake k matches vertices 4k to 4k+3 and the
				// cast in Update holds.
				_ParticleList.Add( Particle );
			}
		}
		#endregion

		#region Base Methods
		public override void Update()
		{
			// Quad / 4 recovers the flake index, e.g. Quad 8 is flake 2.
			for ( int Quad = 0; Quad < _NumParticles * 4; Quad += 4 )
			{
				int ParticleIndex = Quad / 4;

				SnowParticle Particle = (SnowParticle)_ParticleList[ParticleIndex];

				//rotate each unit quad according to the specified/random rotation angles (and later on rotation speed)
				Matrix RotX = Matrix.CreateRotationX( Particle.RotationAngles.X );
				Matrix RotY = Matrix.CreateRotationY( Particle.RotationAngles.Y );
				Matrix RotZ = Matrix.CreateRotationZ( Particle.RotationAngles.Z );

				Matrix Loc = Matrix.CreateTranslation( Particle.Position );

				// In XNA's row-vector order the rotations apply about X, then Y, then Z around the
				// flake's centre, and the translation then places it.
				Matrix World = RotX * RotY * RotZ * Loc;
				// The normal comes out as Forward turned by the flake's rotation, so Orthogonality
				// below is 0 when the flake lies flat and 1 when it stands edge-on.
				Matrix InverseTransposeWorld = Matrix.Invert( Matrix.Transpose( World ) );

				// Corners use the position from before this step's move, so the drawn quad trails
				// the simulated one by one Update.
				_Vertices[Quad].Position = Vector3.Transform( _UnitQuad[0], World );
				_Vertices[Quad + 1].Position = Vector3.Transform( _UnitQuad[1], World );
				_Vertices[Quad + 2].Position = Vector3.Transform( _UnitQuad[2], World );
				_Vertices[Quad + 3].Position = Vector3.Transform( _UnitQuad[3], World );

				//tilt the normal of the flake
				Particle.Normal = Vector3.Transform( Vector3.Forward, InverseTransposeWorld );

				//Find the orthogonality of the snowflake to the 0,-1,0 downward vector
				float Orthogonality = 1 - Math.Abs( Vector3.Dot( Vector3.Down, Particle.Normal ) );

				//Collision detection ( since it is with the ground plane, y values make sense )
				Vector3 TotalDifference = Vector3.Zero;
				// Only corners below the centre count, each adding its offset from the centre
				// weighted by its depth, which pulls the flake toward its lowest side.
				float[] Difference = new float[4];
				Difference[0] = _Vertices[Quad].Position.Y - Particle.Position.Y;
				Difference[1] = _Vertices[Quad + 1].Position.Y - Particle.Position.Y;
				Difference[2] = _Vertices[Quad + 2].Position.Y - Particle.Position.Y;
				Difference[3] = _Vertices[Quad + 3].Position.Y - Particle.Position.Y;

				Vector3 CornerFriction;

				if ( Difference[0] < 0 )
				{
					CornerFriction = _Vertices[Quad].Position - Particle.Position;
					CornerFriction *= -Difference[0];
					TotalDifference += CornerFriction;
				}

				if ( Difference[1] < 0 )
				{
					CornerFriction = _Vertices[Quad + 1].Position - Particle.Position;
					CornerFriction *= -Difference[1];
					TotalDifference += CornerFriction;
				}

				if ( Difference[2] < 0 )
				{
					CornerFriction = _Vertices[Quad + 2].Position - Particle.Position;
					CornerFriction *= -Difference[2];
					TotalDifference += CornerFriction;
				}

				if ( Difference[3] < 0 )
				{
					CornerFriction = _Vertices[Quad + 3].Position - Particle.Position;
					CornerFriction *= -Difference[3];
					TotalDifference += CornerFriction;
				}

				//normalize so that friction is always between 1 and 0
				float TotalDifferenceMagnitude = TotalDifference.Length();
				// Longer pulls are scaled to length 1: an edge-on flake with one corner 1.41 below
				// the centre gives 1.41 × 1.41 = 2, which becomes (0,-1,0).
				if ( TotalDifferenceMagnitude > 1.0f )
				{
					TotalDifference = TotalDifference / TotalDifferenceMagnitude;
				}

				float WindStrength = 0;
				float WindEffect = 0;
				Vector3 TotalForce = Vector3.Zero;

				foreach ( ParticleForce Force in _Forces )
				{
					Vector3 ParticleNormal = Particle.Normal;
					// If the force runs along the normal, the normal is flipped, so ParticleNormal
					// always faces against the force.
					WindEffect = Vector3.Dot( Force.Direction, Particle.Normal );

					if ( WindEffect > 0 )
					{
						ParticleNormal *= -1;
					}

					WindEffect = Math.Abs( WindEffect );

					// Each force pushes with at least a tenth of its strength: Direction (1,0,0),
					// Strength 0.5 and Normal (1,0,0) give a dot of 1, a flipped normal, and
					// (-2,0,0) × 0.5 = (-1,0,0).
					TotalForce += ( ParticleNormal - Force.Direction ) * Math.Max( WindEffect * Force.Strength, Force.Strength * 0.1f );

					if ( WindEffect > WindStrength )
					{
						WindStrength = WindEffect;
					}
				}

				//Force normalization found to be more realistic than hard cutoff, though there had
				//to be an additional offset
				float TotalForceMagnitude = TotalForce.Length();
				// The summed push is capped at length 1.
				if ( TotalForceMagnitude > 1 )
				{
					TotalForce /= TotalForceMagnitude;
				}

				// Position changes here rather than through the particle's Update; a flat flake
				// under no force sinks only 0.01 per step, while the edge-on example above also
				// drifts 0.2 down.
				Particle.Position += ( ( TotalDifference * Orthogonality * _Gravity ) + TotalForce + ( Vector3.Down * _GravityEpsilon ) ) * _OverallSpeed;

				//rotate normally
				Vector3 RotationSpeed = Particle.RotationSpeed;
				// Wind above 0.2 quarters the spin and a nearly flat flake doubles it; both
				// together give half speed.
				if ( WindStrength > 0.2f )
				{
					RotationSpeed *= 0.25f;
				}

				if ( Orthogonality < 0.2f )
				{
					RotationSpeed *= 2.0f;
				}

				Vector3 RotationAngles = Particle.RotationAngles;
				// The angle is tested before adding, so it can pass 2π by one step and then resets
				// to 0 rather than wrapping.
				if ( RotationAngles.X < Math.PI * 2 )
				{
					RotationAngles.X = RotationAngles.X + RotationSpeed.X * _OverallSpeed;
				}
				else
				{
					RotationAngles.X = 0;
				}

				if ( RotationAngles.Y < Math.PI * 2 )
				{
					RotationAngles.Y = RotationAngles.Y + RotationSpeed.Y * _OverallSpeed;
				}
				else
				{
					RotationAngles.Y = 0;
				}

				if ( RotationAngles.Z < Math.PI * 2 )
				{
					RotationAngles.Z = RotationAngles.Z + RotationSpeed.Z * _OverallSpeed;
				}
				else
				{
					RotationAngles.Z = 0;
				}

				// Vector3 is a struct, so the copy must be written back for the change to stick.
				Particle.RotationAngles = RotationAngles;
			}

			base.Update();
		}

		public override void Draw( Matrix View, Matrix Projection, Effect effect, ref RenderTarget2D RenderTarget )
		{
			// The saved state is restored at the end; with no culling, both faces of a spinning
			// flake show.
			RasterizerState Culling = _Device.RasterizerState;
			_Device.RasterizerState = RasterizerState.CullNone;
			_Device.SetRenderTarget( RenderTarget );
			// Clears colour only, to transparent black.
			_Device.Clear( ClearOptions.Target, Vector4.Zero, 1.0f, 0 );

			//Create Data Buffers
			_VertexBuffer?.Dispose();
			// Both buffers are rebuilt from the arrays on every Draw, after the old ones are
			// disposed; 32-bit indices allow more than 65,536 vertices.
			_IndexBuffer?.Dispose();
			_VertexBuffer = new VertexBuffer( _Device, typeof( VertexPositionTexture ), _Vertices.Length, BufferUsage.WriteOnly );
			_VertexBuffer.SetData<VertexPositionTexture>( _Vertices );

			_IndexBuffer = new IndexBuffer( _Device, IndexElementSize.ThirtyTwoBits, _Indices.Length, BufferUsage.WriteOnly );
			_IndexBuffer.SetData<int>( _Indices );

			_VertexDeclaration = VertexPositionTexture.VertexDeclaration;

			//Create Transforms
			Matrix Scale = Matrix.CreateScale( 0.2f );
			Matrix Translation = Matrix.CreateTranslation( Vector3.Zero );

			// One shared transform shrinks all coordinates fivefold, e.g. X 200 becomes 40.
			Matrix World = Matrix.Identity * Scale * Translation;

			effect.CurrentTechnique = effect.Techniques[0];
			effect.Parameters["gWorldXf"].SetValue( World );
			effect.Parameters["gViewXf"].SetValue( View );
			effect.Parameters["gProjectionXf"].SetValue( Projection );
			effect.Parameters["gWorldITXf"].SetValue( Matrix.Invert( World ) );

			// Only the first technique and its first pass are drawn.
			EffectPass pass = effect.CurrentTechnique.Passes[0];

			pass.Apply();

			_Device.Indices = _IndexBuffer;
			_Device.SetVertexBuffer( _VertexBuffer );

			// _Indices.Length / 3 gives two triangles per flake.
			_Device.DrawIndexedPrimitives( PrimitiveType.TriangleList, 0, 0, _Vertices.Length, 0, _Indices.Length / 3 );

			// Restores the back buffer and the saved rasterizer state for later drawing.
			_Device.SetRenderTarget( null );
			_Device.RasterizerState = Culling;
		}
		#endregion
	}
}
