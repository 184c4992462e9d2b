/*
 * Holds a level's scene references and settings and provides services for it during play. Impact
 * particle systems are pooled: PlayImpactPS takes one from the ready queue or instantiates a new
 * one, and Update returns stopped systems to the queue. Terrain detail drawing follows the
 * OptionsModel setting, applied once in Start and then through the showTerrainDetails event until
 * OnDestroy unsubscribes. Two coroutines apply player customization settings to the pushers of
 * every round, one round per frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class LevelDefinition : MonoBehaviour
{
    public Transform centerOfMonumentPosition;
	public float endGameMaxAngle;
	public float endGameTargetAngle;
    public float monumentCameraDistance = 45;
    public float monumentCameraAngle = 45;
    public float monumentFogDistance = 25;
    public GameObject boundingCube;

    public LevelCustomizationGroup customizationGroup;
    public List<Transform> customizationGroupAdditionalPositions;

    public List<RoundInstance> roundInstances;

    public List<GameObject> godAnimationPrefabs;

    public AudioClip[] levelTracks;

    public Terrain levelTerrain;
    public GameObject terrainDetailsParent;

    public GameObject impactPSPrefab;
    private Queue<ParticleSystem> readyImpactParticles = new Queue<ParticleSystem>();
    private List<ParticleSystem> activeParticleSystems = new List<ParticleSystem>();

    void Start()
    {
        Singleton<OptionsModel>.instance.showTerrainDetails += ToggleTerrainDetails;
        ToggleTerrainDetails(Singleton<OptionsModel>.instance.drawTerrainDetails);
    }

    void Update()
    {
        // Iterating backwards keeps the remaining indices valid while RemoveAt shrinks the list.
        for (int i = activeParticleSystems.Count - 1; i >= 0; i--)
        {
            if (!activeParticleSystems[i].isPlaying)
            {
                readyImpactParticles.Enqueue(activeParticleSystems[i]);
                activeParticleSystems.RemoveAt(i);
            }
        }
    }

    public void PlayImpactPS(Vector3 position)
    {
        ParticleSystem ps;

        if (readyImpactParticles.Count > 0)
        {
            ps = readyImpactParticles.Dequeue();
        }
        else
        {
            GameObject go = Instantiate(impactPSPrefab);
            // New systems are parented to the level, so they are destroyed along with it.
            go.transform.parent = transform;
            ps = go.GetComponent<ParticleSystem>();
        }
        ps.transform.position = position;
        ps.Play();
        activeParticleSystems.Add(ps);
    }

    void OnDestroy()
    {
        Singleton<OptionsModel>.instance.showTerrainDetails -= ToggleTerrainDetails;
    }

    private void ToggleTerrainDetails(bool showDetails)
    {
        if (levelTerrain != null)
        {
            levelTerrain.drawTreesAndFoliage = showDetails;
        }

        if (terrainDetailsParent != null)
        {
            terrainDetailsParent.SetActive(showDetails);
        }
    }

    public int GetRoundCount()
    {
        return roundInstances.Count;
    }

    public RoundInstance GetRoundInstance(int index)
    {
        // Indices outside 0 to GetRoundCount() - 1 throw from the List indexer.
        return roundInstances[index];
    }

    public IEnumerator SetCoopCustomizations(List<DefaultPlayerCustomizationSetting> sets)
    {
        for (int i = 0; i < roundInstances.Count; ++i)
        {
            // Yielding before each round spreads the work over frames; with three rounds, the last
            // round is applied on the third resumption.
            yield return null;

            foreach (Pusher pusher in roundInstances[i].activePusherObjects)
            {
                if (pusher == null)
                {
                    continue;
                }

                for (int j = 0; j < sets.Count; ++j)
                {
                    // With several teams, a pusher is matched to a setting by team controller ID.
                    // Otherwise setting j is matched by position to registered player j, so
                    // registeredPlayers needs at least as many entries as sets. If several
                    // settings match one pusher, the last one applied wins.
                    if (Singleton<MultiplayerController>.instance.teams.Count > 1)
                    {
                        if (pusher.playerControls == sets[j].teamControllerID)
                        {
                            pusher.SwapSkin(sets[j].skinTone);
                            pusher.SwapTeamColour(sets[j].teamColor);
                            pusher.SwapHat(sets[j].hatID);
                        }
                    }
                    else
                    {
                        if (pusher.playerControls == Singleton<MultiplayerController>.instance.registeredPlayers[j].playerControllerID)
                        {
                            pusher.SwapSkin(sets[j].skinTone);
                            pusher.SwapTeamColour(sets[j].teamColor);
                            pusher.SwapHat(sets[j].hatID);
                        }
                    }
                }
            }
        }
    }

    public IEnumerator SetCustomizations(DefaultPlayerCustomizationSetting set)
    {
        for (int i = 0; i < roundInstances.Count; ++i)
        {
            yield return null;

            foreach (Pusher pusher in roundInstances[i].activePusherObjects)
            {
                if (pusher == null)
                {
                    continue;
                }

                // Every non-null pusher in every round receives the same skin, colour and hat.
                pusher.SwapSkin(set.skinTone);
                pusher.SwapTeamColour(set.teamColor);
                pusher.SwapHat(set.hatID);
            }
        }
    }
}
