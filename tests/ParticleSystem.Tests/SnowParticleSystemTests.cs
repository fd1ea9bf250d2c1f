using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;

namespace ParticleSystems.Tests
{
	public class SnowParticleSystemTests
	{
		#region Helpers
		//reads the flakes; the device and the effect are only used by Draw
		private class SnowProbe : SnowParticleSystem
		{
			public SnowProbe( int NumParticles )
				: base( null, NumParticles, null )
			{
			}

			public List<BaseParticle> Flakes { get { return _ParticleList; } }
		}

		/// <summary>
		/// Each axis has a different speed, so swapping axes in the tumbling fails the angle
		/// checks.
		/// </summary>
		private static readonly Vector3 _RotationSpeed = new Vector3( 0.01f, 0.02f, 0.03f );

		/// <summary>
		/// This replaces the single flake with a known one at 5,10,-20. A null force adds no wind,
		/// however many Winds are asked for. Otherwise the same force is added Winds times before
		/// one Update.
		/// </summary>
		private static SnowParticle StepOneFlake( float AngleX, ParticleForce Force, int Winds = 1 )
		{
			SnowProbe Snow = new SnowProbe( 1 );
			SnowParticle Flake = new SnowParticle( new Vector3( 5, 10, -20 ), new Vector3( AngleX, 0, 0 ), _RotationSpeed );
			Snow.Flakes[0] = Flake;
			for ( int Wind = 0; Force != null && Wind < Winds; Wind++ )
			{
				Snow.AddForce( Force );
			}

			Snow.Update();
			return Flake;
		}

		private static void AssertNear( Vector3 Expected, Vector3 Actual )
		{
			Assert.True( Vector3.Distance( Expected, Actual ) < 1e-4f, $"expected {Expected}, got {Actual}" );
		}
		#endregion

		[Fact]
		public void UpdateMakesEveryFlakeFall()
		{
			SnowProbe Snow = new SnowProbe( 200 );
			List<Vector3> Before = Snow.Flakes.ConvertAll( Flake => Flake.Position );

			Snow.Update();

			for ( int Index = 0; Index < Before.Count; Index++ )
			{
				// Every flake must end lower after a single step, whatever orientation it started
				// with.
				Assert.True( Snow.Flakes[Index].Position.Y < Before[Index].Y );
			}
		}

		//tilted by 45 degrees: its two low corners slide it down and back by gravity times its orthogonality,
		//and the angle past 2 pi goes back to 0; flat: it falls by the epsilon alone and tumbles twice as fast
		[Theory]
		[InlineData( MathHelper.TwoPi + MathHelper.PiOver4, -0.051421f, -0.041421f, 0.0f, 1.0f )]
		[InlineData( MathHelper.PiOver2, -0.01f, 0.0f, MathHelper.PiOver2 + 0.02f, 2.0f )]
		public void UpdateSlidesAndTumblesByOrientation( float AngleX, float DropY, float DropZ, float ExpectedAngleX, float SpeedFactor )
		{
			SnowParticle Flake = StepOneFlake( AngleX, null );

			AssertNear( new Vector3( 5, 10 + DropY, -20 + DropZ ), Flake.Position );
			AssertNear( new Vector3( ExpectedAngleX, 0.02f * SpeedFactor, 0.03f * SpeedFactor ), Flake.RotationAngles );
		}

		//an upright flake faces 0,0,-1. Wind along the normal turns the normal against it, is cut to length 1
		//and slows the tumbling; wind across it pushes with a tenth of its strength; two winds push as their sum
		[Theory]
		[InlineData( 0, 0, -5, 3.0f, 1, 0, 0, 1, 0.25f )]
		[InlineData( 1, 0, 0, 0.1f, 1, -0.01f, 0, -0.01f, 1.0f )]
		[InlineData( 0, 0, -1, 0.1f, 2, 0, 0, 0.4f, 0.25f )]
		public void AddForceChangesWhereFlakesGo( float DirectionX, float DirectionY, float DirectionZ, float Strength, int Winds, float PushX, float PushY, float PushZ, float SpeedFactor )
		{
			SnowParticle Flake = StepOneFlake( 0, new ParticleForce( new Vector3( DirectionX, DirectionY, DirectionZ ), Strength, 0 ), Winds );

			// With no wind, the upright flake drops 0.21 in Y in one update. The Push values are
			// added on top of that.
			AssertNear( new Vector3( 5 + PushX, 10 - 0.21f + PushY, -20 + PushZ ), Flake.Position );
			AssertNear( _RotationSpeed * SpeedFactor, Flake.RotationAngles );
		}

		[Fact]
		public void BaseParticleUpdateMovesByItsVelocity()
		{
			// The starting velocity of 9,9,9 doesn't carry over. Update sets the velocity to
			// 1,-0.2,4 from its arguments, then moves the position by it: 1,2,3 becomes 2,1.8,7.
			BaseParticle Particle = new BaseParticle( new Vector3( 1, 2, 3 ), new Vector3( 9, 9, 9 ), 1.0f, 100 );

			Particle.Update( new Vector3( 1, 0, 0 ), 0.5f, 0.1f, new Vector3( 0, 0, 2 ), 2.0f );

			AssertNear( new Vector3( 1, -0.2f, 4 ), Particle.Velocity );
			AssertNear( new Vector3( 2, 1.8f, 7 ), Particle.Position );
		}
	}
}
