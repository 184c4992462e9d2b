using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class PSPool : MonoBehaviour
{
    Queue<ParticleSystem> readyImpactParticles = new Queue<ParticleSystem>();
    List<ParticleSystem> activeParticleSystems = new List<ParticleSystem>();

    public GameObject psPrefab;
    public int preloadPSAmount;
    // Start is called before the first frame update
    void Start()
    {
        // Preload some ps bois, so that the first time 
        // there is some lag we dont care
        for(int i = 0; i < preloadPSAmount; i++) {
            PlayImpactPS(999*Vector3.one);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // reset if not playing
        for(int i = activeParticleSystems.Count-1; i >= 0; i--) {
            if(!activeParticleSystems[i].isPlaying) {
                readyImpactParticles.Enqueue(activeParticleSystems[i]);
                activeParticleSystems.RemoveAt(i);
            }
        }
    }

    public void PlayImpactPS(Vector3 position) {
        ParticleSystem ps;
        if(readyImpactParticles.Count > 0) {
            ps = readyImpactParticles.Dequeue();
        } else {
            GameObject impactEffect = Instantiate<GameObject>(psPrefab);
            impactEffect.transform.parent = transform;
            ps = impactEffect.GetComponent<ParticleSystem>();
        }

            ps.transform.position = position;
            ps.transform.rotation = transform.rotation;

        ps.Play();

        activeParticleSystems.Add(ps);
    }
}
