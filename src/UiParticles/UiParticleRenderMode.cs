namespace UiParticles
{
    /// <summary>
    /// Determines how particles are rendered based on the Unit UI bounds
    /// </summary>
    public enum UiParticleRenderMode
    {
        /// <summary>
        /// Particles will always face toward the camera
        /// </summary>
        Billboard,

        /// <summary>
        /// Particles will stretch along the UI plane's Y axis. Insipred by:
        /// http://docs.unity3d.com/Documentation/ScriptReference/ParticleSystemRenderMode.HorizontalBillboard.html
        /// </summary>
        StreachedBillboard
    }
}
