/*
 * A directional force with a strength and a cutoff angle, stored for a particle system to read.
 */
using System;
using Microsoft.Xna.Framework;

namespace ParticleSystems
{
	public class ParticleForce
	{
		#region Member Variables
		private Vector3 _Direction;
		private float _Strength;
		private float _CutoffAngle;
		#endregion

		#region Constructors
		public ParticleForce( Vector3 Direction, float Strength, float CutoffAngle )
		{
			_Direction = Direction;
			// Direction is unit length after construction, but the setter stores whatever it is
			// given.
			_Direction.Normalize();
			_Strength = Strength;

			_CutoffAngle = CutoffAngle;
		}
		#endregion

		#region Properties
		public Vector3 Direction
		{
			get { return _Direction; }
			set { _Direction = value; }
		}

		public float Strength
		{
			get { return _Strength; }
			set { _Strength = value; }
		}

		public float CutoffAngle
		{
			get { return _CutoffAngle; }
			set { _CutoffAngle = value; }
		}
		#endregion
	}
}
