/*
 * Drives weather visuals and sound around the camera. When the weather becomes Rainy, DoRain
 * thickens the background fog each frame and fades a sandstorm backdrop in or out. Once startDelay
 * has elapsed, or whenever the player's biome changes, it switches the rain, snow or sandstorm
 * particles and ambients to match the biome. Any other weather runs EliminateFog and stops every
 * emitter and ambient. Particle event callbacks leave water, snow or sand where particles land.
 */
using System.Collections;
using System.Collections.Generic;
using ParticlePlayground;
using UnityEngine;

public class WeatherEffects : MonoBehaviour
{
	public float startDelay;

	public List<Material> backgroundFog;
	public float fogTransitionSpeed;

	public float minimumY;

    public PlaygroundParticlesC rainParticles;
    public PlaygroundParticlesC snowParticles;
    public PlaygroundParticlesC sandstormParticles;
    public PlaygroundParticlesC sandstormGrainParticles;

    public Renderer sandstormBack;

	[Space]
	public BaseAmbient rainAmbient;
	public BaseAmbient snowAmbient;
	public BaseAmbient sandstormAmbient;

	BiomeID lastBiome;

	bool showSandstormBack;

	void Start()
	{
        GameManager.Instance.WeatherChange += OnWeatherChange;

		// Fog starts clear, and DoRain raises it later.
		foreach (Material fog in backgroundFog)
			fog.SetFloat("_FogDensity", 0f);

        // Event index 0 of each particle system calls the handlers at the bottom of the class.
        PlaygroundC.GetEvent(0, rainParticles).particleEvent += RainSpawnWater;
        PlaygroundC.GetEvent(0, snowParticles).particleEvent += SnowInTheGround;
		PlaygroundC.GetEvent(0, sandstormParticles).particleEvent += SandInTheGround;

		if (GameManager.Instance.Weather == Weather.Rainy)
        {
            // Starting with timer at 60 means that, for a startDelay above 0 and up to 60, the
            // first loop pass already finds the delay passed and shows the effects at once.
            StartCoroutine(DoRain(60));
        }
	}

	void Update()
	{
		Vector3 camPos = Camera.main.transform.position;
		// Follows the camera but never goes below minimumY.
		transform.position = new Vector3(camPos.x, Mathf.Max(camPos.y, minimumY), camPos.z);
	}

	void OnWeatherChange(object sender, WeatherEventArgs args)
	{
        if (args.CurrentWeather == Weather.Rainy)
        {
            // Both branches clear running coroutines, so DoRain and EliminateFog never run
            // together.
            StopAllCoroutines();
            StartCoroutine(DoRain());
        }
        else
		{
            StopAllCoroutines();
            StartCoroutine(EliminateFog());

			rainParticles.Emit(false);
			snowParticles.Emit(false);
			sandstormParticles.Emit(false);
			sandstormGrainParticles.Emit(false);

			rainAmbient.FadeOut();
			snowAmbient.FadeOut();
			sandstormAmbient.FadeOut();
		}
	}

	IEnumerator EliminateFog()
	{
        // Alpha falls by 0.4 per second, so a backdrop at the 0.96 cap fades in about 2.4 seconds
        // before the fog starts clearing.
        Color c = sandstormBack.material.color;
        while (c.a > 0)
        {
            c.a -= Time.deltaTime * 0.4f;
            if (c.a <= 0)
            {
                c.a = 0;
                sandstormBack.gameObject.SetActive(false);
            }
            sandstormBack.material.color = c;
            yield return null;
        }

		// Only the first material is tested, so the list must not be empty. All materials step
		// down together, so the last step can leave densities slightly below zero.
		while(backgroundFog[0].GetFloat("_FogDensity") > 0)
        {
            foreach (Material fog in backgroundFog)
                fog.SetFloat("_FogDensity", fog.GetFloat("_FogDensity") - Time.deltaTime * fogTransitionSpeed);
            yield return null;
        }
	}

	IEnumerator DoRain(float timer = 0)
	{
        // Waits one frame before reading the player's biome.
        yield return null;

		float lastTimer = 0;
		BiomeID biome = Planet.Instance.GetPlayerBiome();
		lastBiome = biome;
		// Only the ambient starts here; particles wait for startDelay or a biome change below. A
		// biome without a case gets nothing.
		switch (biome)
		{
			case BiomeID.Grasslands:
				rainAmbient.Play();
				break;
			case BiomeID.Desert:
				sandstormAmbient.Play();
				break;
			case BiomeID.Tundra:
				snowAmbient.Play();
				break;
		}

		while (GameManager.Instance.Weather == Weather.Rainy)
        {
			// Density rises only while it is under 0.01, so it settles at about that level.
			if (timer >= startDelay && backgroundFog[0].GetFloat("_FogDensity") < 0.01f)
			{
				foreach (Material fog in backgroundFog)
					fog.SetFloat("_FogDensity", fog.GetFloat("_FogDensity") + Time.deltaTime * fogTransitionSpeed);
			}

			biome = Planet.Instance.GetPlayerBiome();

            Color c = sandstormBack.material.color;
            // Backdrop alpha moves toward 0.96 in the desert and toward 0 elsewhere, at 0.4 per
            // second, and the backdrop is deactivated when alpha reaches 0.
            if (showSandstormBack && c.a < 0.96f)
            {
                if (!sandstormBack.gameObject.activeSelf) sandstormBack.gameObject.SetActive(true);
                c.a += Time.deltaTime * 0.4f;
                if (c.a > 0.96f) c.a = 0.96f;
                sandstormBack.material.color = c;
            }
            else if (!showSandstormBack && c.a > 0)
            {
                c.a -= Time.deltaTime * 0.4f;
                if (c.a <= 0)
                {
                    c.a = 0;
                    sandstormBack.gameObject.SetActive(false);
                }
                sandstormBack.material.color = c;
            }

			// The first clause holds on one frame only, when timer crosses startDelay. For
			// example, with startDelay 5, lastTimer 4.99 and timer 5.01. The second clause
			// reapplies the effects when the player enters another biome.
			if ((timer >= startDelay && lastTimer < startDelay) || biome != lastBiome)
			{
				switch (biome)
				{
					case BiomeID.Grasslands:
						// emit is checked first so that a system already running is not restarted.
						if (!rainParticles.emit) rainParticles.Emit(true);
						if (snowParticles.emit) snowParticles.Emit(false);
						if (sandstormParticles.emit) sandstormParticles.Emit(false);
						if (sandstormGrainParticles.emit) sandstormGrainParticles.Emit(false);

						showSandstormBack = false;

						rainAmbient.Play(timer);
						snowAmbient.FadeOut();
						sandstormAmbient.FadeOut();
						break;
					case BiomeID.Desert:
						if (rainParticles.emit) rainParticles.Emit(false);
						if (snowParticles.emit) snowParticles.Emit(false);
						if (!sandstormParticles.emit) sandstormParticles.Emit(true);
						if (!sandstormGrainParticles.emit) sandstormGrainParticles.Emit(true);
						
						showSandstormBack = true;

						rainAmbient.FadeOut();
						snowAmbient.FadeOut();
						sandstormAmbient.Play(timer);
						break;
					case BiomeID.Tundra:
						if (rainParticles.emit) rainParticles.Emit(false);
						if (!snowParticles.emit) snowParticles.Emit(true);
						if (sandstormParticles.emit) sandstormParticles.Emit(false);
						if (sandstormGrainParticles.emit) sandstormGrainParticles.Emit(false);
						
						showSandstormBack = false;

						rainAmbient.FadeOut();
						snowAmbient.Play(timer);
						sandstormAmbient.FadeOut();
						break;
				}
				// Recorded even for biomes without a case, so the switch runs once per change.
				lastBiome = biome;
			}

			lastTimer = timer;
			timer += Time.deltaTime;

			yield return null;
		}
	}

	void RainSpawnWater(PlaygroundEventParticle particle)
	{
		// Every rain particle event splashes upward, but water is added only where the block at
		// the particle's previous position reports a value above zero.
		Planet.Instance.waterSpitInWater.EmitSpit(2, particle.position, Direction.Up, true);
		ChunkBlock block = Planet.Instance.GetChunkBlock(particle.previousParticlePosition);
		if (block.chunk && Planet.Instance.GetBlock(block.chunk, block.x, block.y, true) > 0)
			block.chunk.AddLiquid(block.x, block.y, LiquidID.Water, 2);
	}

    void SnowInTheGround(PlaygroundEventParticle particle)
    {
        // Only 5% of events place snow.
        if (Random.value < 0.05f)
        {
            ChunkBlock wantedBlock = Planet.Instance.GetChunkBlock(particle.position);
            if (wantedBlock.chunk)
            {
                // A filled block above means the spot is buried, so nothing is covered.
                if (Planet.Instance.GetBlock(wantedBlock.chunk, wantedBlock.x, wantedBlock.y + 1, false) > 0)
                {
                    return;
                }

                // Covers this block if it is filled, otherwise the one below, so flakes landing in
                // an empty cell still settle on the surface.
                if (Planet.Instance.GetBlock(wantedBlock.chunk, wantedBlock.x, wantedBlock.y, false) > 0)
                {
                    Planet.Instance.SetCoverage(wantedBlock.chunk, wantedBlock.x, wantedBlock.y, CoverageID.SnowCoverage);
                }
                else if (Planet.Instance.GetBlock(wantedBlock.chunk, wantedBlock.x, wantedBlock.y - 1, false) > 0)
                {
                    Planet.Instance.SetCoverage(wantedBlock.chunk, wantedBlock.x, wantedBlock.y - 1, CoverageID.SnowCoverage);
                }
            }
        }
    }

	void SandInTheGround(PlaygroundEventParticle particle)
	{
		// Uses the same placement as snow with a 20% chance, so sand is placed four times as
		// often.
		if (Random.value < 0.2f)
		{
            ChunkBlock wantedBlock = Planet.Instance.GetChunkBlock(particle.position);
			if (wantedBlock.chunk)
			{
                if (Planet.Instance.GetBlock(wantedBlock.chunk, wantedBlock.x, wantedBlock.y + 1, false) > 0)
                {
                    return;
                }

				if (Planet.Instance.GetBlock(wantedBlock.chunk, wantedBlock.x, wantedBlock.y, false) > 0)
				{
                    Planet.Instance.SetCoverage(wantedBlock.chunk, wantedBlock.x, wantedBlock.y, CoverageID.SandCoverage);
				}
                else if (Planet.Instance.GetBlock(wantedBlock.chunk, wantedBlock.x, wantedBlock.y - 1, false) > 0)
                {
                    Planet.Instance.SetCoverage(wantedBlock.chunk, wantedBlock.x, wantedBlock.y - 1, CoverageID.SandCoverage);
                }
			}
		}
	}
}
