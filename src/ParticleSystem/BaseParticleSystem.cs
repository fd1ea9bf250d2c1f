/*
 * Base for particle systems: it holds the particle list, a list of forces, the particle count and
 * gravity settings, with Update and Draw left for subclasses to override.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ParticleSystems
{
	public class BaseParticleSystem
	{
		#region Member Variables
		protected List<BaseParticle> _ParticleList;
		protected List<ParticleForce> _Forces;

		protected int _NumParticles;

		/// <summary>
		/// Defaults for the one-argument constructor; the other constructor replaces both.
		/// </summary>
		protected float _Gravity = 0.2f;
		protected float _GravityEpsilon = 0.1f;

		protected Vector3[] _WindDirections;
		protected float[] _WindStrengths;
		#endregion

		public BaseParticleSystem( int NumParticles )
		{
			_NumParticles = NumParticles;

			// The count only sets capacity; the list starts empty and subclasses add the
			// particles.
			_ParticleList = new List<BaseParticle>( _NumParticles );
			_Forces = new List<ParticleForce>();
		}

		public BaseParticleSystem( float Gravity, float GravityEpsilon, int NumParticles )
		{
			_Gravity = Gravity;
			_GravityEpsilon = GravityEpsilon;

			_NumParticles = NumParticles;

			_ParticleList = new List<BaseParticle>( _NumParticles );
			_Forces = new List<ParticleForce>();
		}

		#region Base Methods
		public virtual void Update()
		{
		}

		public virtual void Draw( Matrix View, Matrix Projection, Effect effect, ref RenderTarget2D RenderTarget )
		{

		}

		/// <summary>
		/// Forces build up in the order added, and duplicates are kept.
		/// </summary>
		public void AddForce( ParticleForce Force )
		{
			_Forces.Add( Force );
		}
		#endregion
	}
}
