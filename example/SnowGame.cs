/*
 * Shows falling snow. LoadContent builds the flake effect, a 1000-flake system pushed sideways by
 * one wind force, a render target the size of the back buffer, and the camera matrices. Update and
 * Draw need all of these, so LoadContent must run first. Each Update moves the flakes one step per
 * frame regardless of elapsed time. Each Draw renders the flakes into the target and then copies
 * the target onto a dark blue screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ParticleSystems;

namespace Example
{
	public class SnowGame : Game
	{
		#region Member Variables
		private GraphicsDeviceManager _Graphics;
		private Effect _FlakeMaterial;
		private SnowParticleSystem _Snow;
		private RenderTarget2D _Target;
		private SpriteBatch _SpriteBatch;

		/// <summary>
		/// The camera sits 60 units along +Z and looks at the origin, with +Y up.
		/// </summary>
		private Matrix _View = Matrix.CreateLookAt( new Vector3( 0, 0, 60 ), Vector3.Zero, Vector3.Up );
		private Matrix _Projection;
		#endregion

		#region Constructors
		public SnowGame()
		{
			//Draw uses 32-bit indices
			_Graphics = new GraphicsDeviceManager( this );
			_Graphics.GraphicsProfile = GraphicsProfile.HiDef;
		}
		#endregion

		#region Base Methods
		protected override void LoadContent()
		{
			_FlakeMaterial = FlakeMaterial.Create( GraphicsDevice );
			_Snow = new SnowParticleSystem( _FlakeMaterial, 1000, GraphicsDevice );
			// Wind along +X with strength 0.05.
			_Snow.AddForce( new ParticleForce( new Vector3( 1, 0, 0 ), 0.05f, 0.0f ) );

			PresentationParameters Parameters = GraphicsDevice.PresentationParameters;
			_Target = new RenderTarget2D( GraphicsDevice, Parameters.BackBufferWidth, Parameters.BackBufferHeight );
			_SpriteBatch = new SpriteBatch( GraphicsDevice );
			// Uses the viewport's aspect ratio, so it matches the target created above. Anything
			// closer than 1 or farther than 1000 units is clipped.
			_Projection = Matrix.CreatePerspectiveFieldOfView( MathHelper.PiOver4, GraphicsDevice.Viewport.AspectRatio, 1.0f, 1000.0f );
		}

		protected override void Update( GameTime Time )
		{
			if ( Keyboard.GetState().IsKeyDown( Keys.Escape ) )
			{
				Exit();
			}

			_Snow.Update();
			base.Update( Time );
		}

		protected override void Draw( GameTime Time )
		{
			// Snow.Draw puts the back buffer back as the render target, so the clear below paints
			// the screen and not the flakes.
			_Snow.Draw( _View, _Projection, _FlakeMaterial, ref _Target );

			GraphicsDevice.Clear( new Color( 10, 15, 30 ) );
			_SpriteBatch.Begin();
			// The target is the same size as the back buffer, so drawing it at the origin covers
			// the screen. A white tint leaves its colors unchanged.
			_SpriteBatch.Draw( _Target, Vector2.Zero, Color.White );
			_SpriteBatch.End();
			base.Draw( Time );
		}
		#endregion

		public static void Main()
		{
			using ( SnowGame Game = new SnowGame() )
			{
				Game.Run();
			}
		}
	}
}
