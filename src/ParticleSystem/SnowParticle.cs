/*
 * A snowflake particle with a fixed mass of 1 that adds a surface normal and per-axis rotation
 * angles and speeds, all read-write. SnowParticleSystem reads and rewrites these on each step.
 */
using Microsoft.Xna.Framework;

namespace ParticleSystems
{
	class SnowParticle : BaseParticle
	{
		#region Member Variables
		protected Vector3 _Normal;
		protected Vector3 _RotationAngles;
		protected Vector3 _RotationSpeed;
		#endregion

		#region Constructors
		/// <summary>
		/// Velocity stays zero, and Normal stays zero until the system's Update computes it.
		/// </summary>
		public SnowParticle( Vector3 Position, Vector3 RotationAngles, Vector3 RotationSpeed )
			: base( Position, 1.0f ) // Mass is assumed to be 1
		{
			_RotationAngles = RotationAngles;
			_RotationSpeed = RotationSpeed;
		}
		#endregion

		#region Properties
		public Vector3 Normal { get { return _Normal; } set { _Normal = value; } }
		public Vector3 RotationAngles { get { return _RotationAngles; } set { _RotationAngles = value; } }
		public Vector3 RotationSpeed { get { return _RotationSpeed; } set { _RotationSpeed = value; } }
		#endregion

		#region Base Methods
		public override void Update( Vector3 Direction, float Gravity, float GravityEpsilon, Vector3 TotalForce, float OverallSpeed )
		{
			// Motion is the same as the base particle's.
			base.Update( Direction, Gravity, GravityEpsilon, TotalForce, OverallSpeed );
		}
		#endregion
	}
}
