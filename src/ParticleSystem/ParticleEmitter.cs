/*
 * An empty class whose only constructor takes no arguments.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ParticleSystems
{
	public class ParticleEmitter
	{
		#region Constructors
		public ParticleEmitter()
		{

		}
		#endregion
	}
}
