namespace GunBreaker.Gameplay.Blocks
{
    /// <summary>
    /// A generic delegate with only one <see cref="Block"/> argument.
    /// </summary>
    /// <param name="sender">The object that triggered the event.</param>
    public delegate void BlockEvent(Block sender);

    /// <summary>
    /// A generic delegate with <see cref="Block"/> arguments.
    /// </summary>
    /// <param name="sender">The object that triggered the event.</param>
    /// <param name="subBlock">The sub-block the event is being triggered for, otherwise null.</param>
    public delegate void BlockSubBlockEvent(Block sender, Block subBlock);
}
