/*
 * Gets a HiDef device by running a game for one frame. It draws one updated snow step into a
 * 320x240 target and checks three things: some pixel is not fully transparent, no render target is
 * left bound, and the rasterizer state set beforehand is still in place. A second Draw must
 * dispose the index buffer the first one left bound.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace ParticleSystems.Tests
{
	public class DrawTests
	{
		[Fact]
		public void DrawRendersFlakesIntoTheTargetAndRestoresTheDevice()
		{
			using ( Game Game = new Game() )
			{
				GraphicsDeviceManager Graphics = new GraphicsDeviceManager( Game );
				Graphics.GraphicsProfile = GraphicsProfile.HiDef;
				// The device only exists after a frame has run.
				Game.RunOneFrame();

				GraphicsDevice Device = Game.GraphicsDevice;
				Effect FlakeEffect = FlakeMaterial.Create( Device );
				SnowParticleSystem Snow = new SnowParticleSystem( FlakeEffect, 1000, Device );
				RenderTarget2D Target = new RenderTarget2D( Device, 320, 240 );
				Matrix View = Matrix.CreateLookAt( new Vector3( 0, 0, 60 ), Vector3.Zero, Vector3.Up );
				Matrix Projection = Matrix.CreatePerspectiveFieldOfView( MathHelper.PiOver4, 320 / 240.0f, 1.0f, 1000.0f );
				// A non-default state, so the check after Draw shows that Draw restored it.
				Device.RasterizerState = RasterizerState.CullClockwise;

				Snow.Update();
				Snow.Draw( View, Projection, FlakeEffect, ref Target );

				Color[] Pixels = new Color[320 * 240];
				Target.GetData( Pixels );
				Assert.Contains( Pixels, Pixel => Pixel.A > 0 );
				Assert.Empty( Device.GetRenderTargets() );
				Assert.Same( RasterizerState.CullClockwise, Device.RasterizerState );

				IndexBuffer FirstIndices = Device.Indices;
				Snow.Draw( View, Projection, FlakeEffect, ref Target );
				Assert.True( FirstIndices.IsDisposed );
			}
		}
	}
}
