using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Records trail points and moves a particle emitter along them; the recorded points feed gesture
/// checks.
/// </summary>
public class Trail : MonoBehaviour
{
    // reference to the particles in the scene
    [SerializeField]
    private ParticleSystem particles = null;
    [SerializeField]
    private int particlesPerSegment; // how many particles are spawned per trail segment

    // container that holds all the points of the trail
    private List<Vector3> points;

    void Awake()
    {
        points = new List<Vector3>();
    }

    public void MoveTo(Vector3 newPos, bool draw = true)
    {
        // add newPos to the trail points
        points.Add(newPos);

        // move the particles to the new position
        particles.transform.localPosition = newPos;

        // emit new particles
        if (draw)
        {
            // Particles are emitted only at the new position, so fast moves leave gaps between
            // segments.
            particles.Emit(particlesPerSegment);
        }
    }

    // emit a bunch of extra particles and stop drawing
    public void Destroy()
    {
        // remove the trail points
        points.Clear();

        // spawn a copy of the particles to play the fade out
        ParticleSystem newParticles = Instantiate(particles, transform);

        // update all particles so the trail will fade away in a cool way
        ParticleSystem.Particle[] currentParticles = new ParticleSystem.Particle[particles.particleCount];
        particles.GetParticles(currentParticles);

        // Bursts the copied particles outward and gives them all one second left, matching the one
        // second before the copy is removed.
        for (int i = 0; i < particles.particleCount; i++)
        {
            currentParticles[i].velocity *= 100f;
            currentParticles[i].remainingLifetime = 1f;
            currentParticles[i].angularVelocity *= 20f;
        }

        // replace the particles with the new particles
        newParticles.SetParticles(currentParticles, particles.particleCount);

        // disable the trail effect on the particles for a smoother fadeout
        var trail = newParticles.trails;
        trail.enabled = false;

        // ad some gravity so it feels like the stars are falling
        var main = newParticles.main;
        main.gravityModifier = 0.001f;

        // restart the second particle system, and destroy it a bit after
        newParticles.Play();
        // Delay matches the remainingLifetime set above.
        Destroy(newParticles.gameObject, 1f);

        // remove all particles from the original particle system
        particles.Clear();
    }

    public List<Vector2> GetPointsOnPlane()
    {
        // project all points on to the (0, 0) plane
        List<Vector2> planarPoints = points.ConvertAll(delegate (Vector3 p) { return (Vector2)Vector3.ProjectOnPlane(p, Vector3.forward); });

        return planarPoints;
    }

    public bool isEmpty()
    {
        return points.Count == 0;
    }
}
