using GunBreaker.Gameplay.Blocks;

namespace GunBreaker.Managers
{
    /// <summary>
    /// A generic delegate with <see cref="Gun"/> and <see cref="WeaponManager"/> arguments.
    /// </summary>
    /// <param name="sender">The object that triggered the event.</param>
    /// <param name="target">The <see cref="Gun"/> the event is being triggered for, otherwise null.</param>
    public delegate void WeaponEvent(WeaponManager sender, Gun target);

    /// <summary>
    /// A generic delegate with <see cref="Block"/> and <see cref="BlockLineManager"/> arguments.
    /// </summary>
    /// <param name="sender">The object that triggered the event.</param>
    /// <param name="block">The <see cref="Block"/> the event is being triggered for.</param>
    public delegate void BlockLineManagerEvent(BlockLineManager sender, Block block);
}
