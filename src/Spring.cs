using UnityEngine;

/// <summary>
/// Damped spring for the rope wave: the value is pulled toward the target by strength and slowed by
/// damper, so a kick from SetVelocity swings and dies out.
/// </summary>
public class Spring
{
    private float strength;
    private float damper;
    private float target;
    private float velocity;
    private float value;

    public float Value => value;

    public void Update(float deltaTime)
    {
        float force = (target - value) * strength - velocity * damper;
        velocity += force * deltaTime;
        value += velocity * deltaTime;
    }

    public void SetTarget(float target) { this.target = target; }
    public void SetVelocity(float velocity) { this.velocity = velocity; }
    public void SetDamper(float damper) { this.damper = damper; }
    public void SetStrength(float strength) { this.strength = strength; }
}
