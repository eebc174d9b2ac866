namespace EntityManager
{
    /// <summary>
    /// The state of an entity that the controllers report each frame and the spine bridges turn into animations.
    /// None comes first so the first real state always raises the change event.
    /// </summary>
    public enum AnimationState
    {
        None,
        Idle,
        Walk,
        BackWalk,
        Run,
        BackRun,
        Slide,
        SlideMove,
        Jump,
        Airborne,
        Fall,
        FallEnd,
        Crouch,
        Attack,
        Mine,
        Plowing,
        Hurt,
        Knockback,
        KnockbackEnd,
        Death,
        BackStep,
        BackStepEnd,
        Preparation,
        Sleep,
        Graze,
        Stand,
        Peck,
        Fly,
        FlyUp,
        FlapWings
    }
}
