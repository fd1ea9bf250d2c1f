// Stand-in for the compiled flake effect: an XNA game built it from an .fx file, but MonoGame's
// effect compiler needs Wine on Linux. This writes MonoGame's effect format for its OpenGL backend
// in memory around two small GLSL shaders: the vertex shader takes the position through gWorldXf,
// gViewXf and gProjectionXf, the pixel shader writes opaque white.
using System.IO;
using System.Text;
using Microsoft.Xna.Framework.Graphics;

namespace ParticleSystems
{
	public static class FlakeMaterial
	{
		#region Member Variables
		//the constant buffer arrives as vs_uniforms_vec4; a matrix stored there is p times it as dot products
		private const string VertexShader =
			"uniform vec4 vs_uniforms_vec4[16];\n" +
			"uniform vec4 posFixup;\n" +
			"attribute vec4 vs_v0;\n" +
			"vec4 Mul( vec4 p, int c )\n" +
			"{\n" +
			"	return vec4( dot( p, vs_uniforms_vec4[c] ), dot( p, vs_uniforms_vec4[c + 1] ), dot( p, vs_uniforms_vec4[c + 2] ), dot( p, vs_uniforms_vec4[c + 3] ) );\n" +
			"}\n" +
			"void main()\n" +
			"{\n" +
			"	gl_Position = Mul( Mul( Mul( vs_v0, 0 ), 4 ), 8 );\n" +
			"	gl_Position.y = gl_Position.y * posFixup.y;\n" +
			"	gl_Position.xy += posFixup.zw * gl_Position.ww;\n" +
			"	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n" +
			"}\n";

		private const string PixelShader = "void main()\n{\n	gl_FragColor = vec4( 1.0 );\n}\n";

		private static readonly string[] _Parameters = { "gWorldXf", "gViewXf", "gProjectionXf", "gWorldITXf" };
		#endregion

		#region Methods
		public static Effect Create( GraphicsDevice Device )
		{
			MemoryStream Stream = new MemoryStream();
			BinaryWriter Writer = new BinaryWriter( Stream );

			//header: version 10, profile 0 (OpenGL), effect key
			Writer.Write( Encoding.ASCII.GetBytes( "MGFX" ) );
			Writer.Write( (byte)10 );
			Writer.Write( (byte)0 );
			Writer.Write( 1 );

			//one constant buffer holds the four matrices, 64 bytes apart
			Writer.Write( 1 );
			Writer.Write( "vs_uniforms_vec4" );
			Writer.Write( (short)256 );
			Writer.Write( _Parameters.Length );
			for ( int Index = 0; Index < _Parameters.Length; Index++ )
			{
				Writer.Write( Index );
				Writer.Write( (ushort)( Index * 64 ) );
			}

			//shader 0 is the vertex shader with the buffer and the position attribute, shader 1 the pixel shader
			Writer.Write( 2 );
			foreach ( string Code in new[] { VertexShader, PixelShader } )
			{
				bool IsVertexShader = Code == VertexShader;
				Writer.Write( IsVertexShader );
				Writer.Write( Code.Length );
				Writer.Write( Encoding.ASCII.GetBytes( Code ) );
				Writer.Write( (byte)0 );
				if ( IsVertexShader )
				{
					//constant buffer 0, and the attribute vs_v0 for the position
					Writer.Write( (byte)1 );
					Writer.Write( (byte)0 );
					Writer.Write( (byte)1 );
					Writer.Write( "vs_v0" );
					Writer.Write( (byte)VertexElementUsage.Position );
					Writer.Write( (byte)0 );
					Writer.Write( (short)0 );
				}
				else
				{
					Writer.Write( (byte)0 );
					Writer.Write( (byte)0 );
				}
			}

			//parameters: 4x4 float matrices with no semantic, annotations, elements or members
			Writer.Write( _Parameters.Length );
			foreach ( string Name in _Parameters )
			{
				Writer.Write( (byte)EffectParameterClass.Matrix );
				Writer.Write( (byte)EffectParameterType.Single );
				Writer.Write( Name );
				Writer.Write( "" );
				Writer.Write( 0 );
				Writer.Write( (byte)4 );
				Writer.Write( (byte)4 );
				Writer.Write( 0 );
				Writer.Write( 0 );
				for ( int Value = 0; Value < 16; Value++ )
				{
					Writer.Write( 0.0f );
				}
			}

			//one technique with one pass of shaders 0 and 1, and no blend, depth-stencil or rasterizer state
			Writer.Write( 1 );
			Writer.Write( "Flake" );
			Writer.Write( 0 );
			Writer.Write( 1 );
			Writer.Write( "Pass0" );
			Writer.Write( 0 );
			Writer.Write( 0 );
			Writer.Write( 1 );
			Writer.Write( false );
			Writer.Write( false );
			Writer.Write( false );

			Writer.Write( Encoding.ASCII.GetBytes( "MGFX" ) );
			return new Effect( Device, Stream.ToArray() );
		}
		#endregion
	}
}
