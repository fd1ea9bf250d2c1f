/*
 * A point mass with position, velocity and lifespan, moved one step at a time by Update; Position
 * and Velocity can be read and overwritten from outside.
 */
using System;
using Microsoft.Xna.Framework;

namespace ParticleSystems
{
	public class BaseParticle
	{
		#region Member Variables
		protected Vector3 _Position;
		protected Vector3 _Velocity;
		protected float _Mass;
		protected int _LifeSpan;
		protected Boolean _IsActive;
		#endregion

		#region Constructors
		public BaseParticle( Vector3 Position, Vector3 Velocity, float Mass, int LifeSpan )
		{
			_Position = Position;
			_Velocity = Velocity;

			_Mass = Mass;

			_LifeSpan = LifeSpan;
		}

		/// <summary>
		/// Velocity and lifespan keep their zero defaults.
		/// </summary>
		public BaseParticle( Vector3 Position, float Mass )
		{
			_Position = Position;

			_Mass = Mass;
		}
		#endregion

		#region Base Methods
		public virtual void Update( Vector3 Direction, float Gravity, float GravityEpsilon, Vector3 TotalForce, float OverallSpeed )
		{
			// Velocity is replaced, not accumulated: Direction (0,-1,0), Gravity 0.2,
			// GravityEpsilon 0.1, no force and speed 1 give (0,-0.3,0), which is then added to
			// Position.
			_Velocity = ( Direction * Gravity + TotalForce + ( Vector3.Down * GravityEpsilon ) ) * OverallSpeed;
			_Position += _Velocity;
		}
		#endregion

		#region Properties
		public Vector3 Position { get { return _Position; } set { _Position = value; } }
		public Vector3 Velocity { get { return _Velocity; } set { _Velocity = value; } }
		#endregion
	}
}
