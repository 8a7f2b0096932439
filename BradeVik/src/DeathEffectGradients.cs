/*
 * Tints the death effect's particles once in Start, according to the team of the entity behind it.
 * Each child ParticleSystem is checked by name. "BigEmitter" gets a random start color between two
 * colors. "LittleEmitter" gets one gradient for start color, trail color and trail lifetime color.
 * Black teams use the inspector fields; other teams use fixed gold colors for Red and blue colors
 * for Blue. Any other team color, or any other emitter name, leaves the particles as they are.
 */
using UnityEngine;

public class DeathEffectGradients : MonoBehaviour
{
	private Gradient blueGrad;
	private Gradient goldGrad;
	private Color blue1;
	private Color blue2;
	private Color gold1;
	private Color gold2;
	/// <summary>
	/// Inspector-set gradient and color range, used only for black teams in place of the built-in
	/// gold or blue ones.
	/// </summary>
	public Gradient blackGradient;
    public Color minBlackGradient;
    public Color maxBlackGradient;

	private EntityState entityState;

    void Start()
    {
        blueGrad = blueGradient();
		goldGrad = goldGradient();
		blue1 = new Color(25f/255f, 192f/255f, 245f/255f, 1f);
		blue2 = new Color(58f/255f, 76f/255f, 246f/255f, 1f);
		gold1 = new Color(246f/255f, 250f/255f, 107f/255f, 1f);
		gold2 = new Color(236f/255f, 189f/255f, 8f/255f, 1f);
		entityState = GetComponent<EntityState>();
        GameLogic.Entity ent = entityState.entityStateForVisuals;
        GameLogic.Team t = entityState.game.GetEntityTeam(ent);

        // Particles are only tinted when there is an entity.
        if (ent != null)
        {
            ParticleSystem[] components = gameObject.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem p in components)
            {
                // Module handles are structs, but setting their properties writes straight to the
                // particle system, so nothing needs to be assigned back.
                ParticleSystem.MainModule m = p.main;
                ParticleSystem.TrailModule trail = p.trails;
                ParticleSystem.ColorOverLifetimeModule cOL = p.colorOverLifetime;

				// The black-team flag is checked before the team color, so a black team never uses
				// the red or blue colors.
				if (t.blackTeam)
				{
					if (p.name == "BigEmitter")
					{
						m.startColor = new ParticleSystem.MinMaxGradient(minBlackGradient, maxBlackGradient);
					}
					else if (p.name == "LittleEmitter")
					{
						m.startColor = blackGradient;
						trail.colorOverTrail = blackGradient;
						trail.colorOverLifetime = blackGradient;
					}
				}
				else
				{

					switch (t.color)
					{
						case GameLogic.Team.Color.Red:
							if (p.name == "BigEmitter")
							{
								m.startColor = new ParticleSystem.MinMaxGradient(gold1, gold2);
							}
							else if (p.name == "LittleEmitter")
							{
								m.startColor = goldGrad;
								trail.colorOverTrail = goldGrad;
								trail.colorOverLifetime = goldGrad;
							}
							break;

						case GameLogic.Team.Color.Blue:
							if (p.name == "BigEmitter")
							{
								m.startColor = new ParticleSystem.MinMaxGradient(blue1, blue2);
							}
							else if (p.name == "LittleEmitter")
							{
								m.startColor = blueGrad;
								trail.colorOverTrail = blueGrad;
								trail.colorOverLifetime = blueGrad;
							}
							break;
					}
				}
            }
        }
	}

	/// <summary>
	/// Builds a new gradient on each call. It has six color keys from time 0 to 0.82, and the last
	/// color holds from there to the end. Alpha stays at 1 over the whole range.
	/// </summary>
	public Gradient blueGradient() {
		Gradient gradient = new Gradient();

		//white 255 255 255, 0%
		//light blue 124 221 255, 16%
		//yellow 255 254 0 29%
		//pink 250 192 245, 65%
		//blue 58 76 246, 72%
		//pure blue 0 0 255 82%
		GradientColorKey[] colorKey = new GradientColorKey[6];
		colorKey[0].color = new Color(255f/255f, 255f/255f, 255f/255f, 1f);
		colorKey[0].time = 0f;
		colorKey[1].color = new Color(124f/255f, 221f/255f, 255f/255f, 1f);
		colorKey[1].time = 0.16f;
		colorKey[2].color = new Color(255f/255f, 254f/255f, 0f/255f, 1f);
		colorKey[2].time = 0.29f;
		colorKey[3].color = new Color(250f/255f, 192f/255f, 245f/255f, 1f);
		colorKey[3].time = 0.65f;
		colorKey[4].color = new Color(58f/255f, 76f/255f, 246f/255f, 1f);
		colorKey[4].time = 0.72f;
		colorKey[5].color = new Color(0f/255f, 0f/255f, 255f/255f, 1f);
		colorKey[5].time = 0.82f;

		// alpha 100%, 0%, alpha 100%, 100%
		GradientAlphaKey[] alphaKey = new GradientAlphaKey[2];
		alphaKey[0].alpha = 1.0f;
		alphaKey[0].time = 0f;
		alphaKey[1].alpha = 1.0f;
		alphaKey[1].time = 1f;

		gradient.SetKeys(colorKey, alphaKey);

		return gradient;
	}

		/// <summary>
		/// Uses the same six key times and constant alpha as blueGradient, with its own colors.
		/// </summary>
		public Gradient goldGradient() {
		Gradient gradient = new Gradient();

		GradientColorKey[] colorKey = new GradientColorKey[6];
		colorKey[0].color = new Color(255f/255f, 255f/255f, 255f/255f, 1f);
		colorKey[0].time = 0f;
		colorKey[2].color = new Color(254f/255f, 241f/255f, 67f/255f, 1f);
		colorKey[1].time = 0.16f;
		colorKey[1].color = new Color(255f/255f, 173f/255f, 8f/255f, 1f);
		colorKey[2].time = 0.29f;
		colorKey[3].color = new Color(255f/255f, 173f/255f, 7f/255f, 1f);
		colorKey[3].time = 0.65f;
		colorKey[4].color = new Color(251f/255f, 42f/255f, 6f/255f, 1f);
		colorKey[4].time = 0.72f;
		colorKey[5].color = new Color(0f/255f, 0f/255f, 255f/255f, 1f);
		colorKey[5].time = 0.82f;

		// alpha 100%, 0%, alpha 100%, 100%
		GradientAlphaKey[] alphaKey = new GradientAlphaKey[2];
		alphaKey[0].alpha = 1.0f;
		alphaKey[0].time = 0f;
		alphaKey[1].alpha = 1.0f;
		alphaKey[1].time = 1f;

		gradient.SetKeys(colorKey, alphaKey);

		return gradient;
	}
}
