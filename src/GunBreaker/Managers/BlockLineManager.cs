using GunBreaker.Gameplay.Blocks;
using GunBreaker.Utils.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace GunBreaker.Managers
{
    /// <summary>
    /// Manages how a line of Blocks will be created.
    /// </summary>
    public class BlockLineManager : Unify.Singleton<BlockLineManager>
    {
        /// <summary>
        /// Defines how the Level Block Pool should be constructed, if it
        /// should be added with more items with each level update, or if
        /// it should just be replaced by the new level items.
        /// </summary>
        public enum BlockPoolLevelAdditionModes
        {
            AddLevelBlocksToPool,
            CopyLevelBlocksToPool
        }

        /// <summary>
        /// Defines how a Block should be colorized, either on automatic by colors 
        /// defined by this Manager. Or through predefined settings of the Block's BlockCreationMeta.
        /// </summary>
        public enum ColorizeMethod
        {
            AUTO,
            PREDEFINED
        }

        [Serializable]
        public class BlockCreationMeta
        {
            public GameObject BlockPrefab;
            public bool Colorize = false;
            public ColorizeMethod ColorizeMethod = ColorizeMethod.AUTO;
            public Color ColorToApply = Color.white;
            [Range(0, 1)]
            public float CreationRate = 0;
            [HideInInspector]
            public int CreatedBlocks = 0;
            [Range(1, 100)]
            public int MaxBlocksPerLine = 1;
        }

        [Serializable]
        public class BlockLineLevelMeta
        {
            [Range(1, 100)]
            public int BlocksPerLine;
            public List<BlockCreationMeta> BlocksToAddToPool = new List<BlockCreationMeta>();
            public List<Color> BlockColorsPattern = new List<Color>();
        }

        [Serializable]
        private class BlockMeta
        {
            public int BlockType;
            public float BlockHP;
            public float BlockMaxHP = -1;
            public bool Colorize;
            public Color BlockColor;
            public List<string> DisabledModifiers = new List<string>();
        }

        [Serializable]
        private class BlockLineSession
        {
            public List<BlockMeta> BlockMetas = new List<BlockMeta>();
        }

        private struct Range
        {
            public float Min;
            public float Max;
            public Range(float min, float max)
            {
                Min = min;
                Max = max;
            }
        }

        public Transform BlockLineContainer;
        #region PREFABS
        [Header("Main Settings")]
        [Range(1, 100)]
        public int BlocksPerLine = 1;
        public GameObject NormalBlockPrefab;
        public GameObject EndBlockPrefab;
        public Vector3 CameraSwitchBlockAlignment;
        #endregion

        #region COLORS
        public Color NormalBlockColor = Color.white;
        public Color EndBlockColor = Color.white;
        #endregion

        #region SETTINGS
        public float LineAlignmentSpeed = 10;
        public float LineAlignmentDelay = .1f;
        public float DistanceBetweenBlocks = 2.5f;

        [Header("Level Settings")]
        [Range(0, 1)]
        public float BlockHPIncreasePercent = 0.025f;
        /// <summary>
        /// Defines how the Level Block Pools should be constructed, if each defined
        /// Level Block Pool should be added to the Pool of its previous Level, or 
        /// if it should just be replaced.
        /// </summary>
        public BlockPoolLevelAdditionModes BlockPoolLevelAdditionMode;
        #endregion

        #region LEVEL SETTINGS
        public List<BlockLineLevelMeta> Levels = new List<BlockLineLevelMeta>();
        #endregion

        #region PERSISTANCE
        [Header("Persistance Settings")]
        public string BlocksResourcesFolder = "Prefabs/Blocks";
        #endregion

        #region EVENTS
        private BlockLineManagerEvent _onLineCreation = null;
        public event BlockLineManagerEvent OnLineCreation
        {
            add
            {
                _onLineCreation -= value;
                _onLineCreation += value;
            }
            remove
            {
                _onLineCreation -= value;
            }
        }

        private BlockLineManagerEvent _onBlockDestroy = null;
        public event BlockLineManagerEvent OnBlockDestroy
        {
            add
            {
                _onBlockDestroy -= value;
                _onBlockDestroy += value;
            }
            remove
            {
                _onBlockDestroy -= value;
            }
        }

        private BlockLineManagerEvent _onAllBlocksDestroy = null;
        public event BlockLineManagerEvent OnAllBlocksDestroy
        {
            add
            {
                _onAllBlocksDestroy -= value;
                _onAllBlocksDestroy += value;
            }
            remove
            {
                _onAllBlocksDestroy -= value;
            }
        }
        #endregion

        private List<Block> _allLoadedBlocks = new List<Block>();
        /// <summary>
        /// Pool of possible Blocks that can be generated in the line.
        ///     Uses weight points. The higher the weight of a given prefab, the higher
        ///     the chance of a prefab to be created.
        ///     NOTE: Block line only supports one endback block at line, this is the 
        ///     reason why the endblock is not on the pool.
        /// </summary>
        private List<BlockCreationMeta> _currentBlockPrefabPool = new List<BlockCreationMeta>();

        private List<Color> _currentBlockColorsPattern = new List<Color>();
        private int _currentBlockColorsPatternIndex = 0;

        /// <summary>
        /// Current active blocks on scene.
        /// </summary>
        private List<Block> _currentBlocks = new List<Block>();

        private int _currentLevel = -1;
        /// <summary>
        /// Gets or sets the Manager's current level.
        /// </summary>
        public int CurrentLevel
        {
            get
            {
                return _currentLevel;
            }

            set
            {
                if (_currentLevel != value)
                {
                    _currentLevel = Mathf.Clamp(value, 0, Mathf.Max(Levels.Count - 1, 0));
                    if (_currentLevel != value)
                    {
                        Debug.LogWarning("BlockLineManager => CurrentLevel value has been clamped.");
                    }
                    UpdateSettingsToCurrentLevel();
                }
            }
        }

        /// <summary>
        /// Gets a count of how many blocks were created at the current line.
        /// </summary>
        public int CurrentLineBlocksCount
        {
            get
            {
                return _currentBlocks.Count;
            }
        }

        /// <summary>
        /// Gets the blocks that are currently alive (not destroyed).
        /// </summary>
        public List<Block> CurrentAliveBlocks
        {
            get
            {
                return _currentBlocks.Where(b => !b.IsDestroyed).ToList();
            }
        }

        public Block CurrentActiveBlock
        {
            get
            {
                return CurrentAliveBlocks.Where(b => !b.NoDamage).FirstOrDefault();
            }
        }

        private int _currentCameraSwitch = -1;

        private const string _LAST_BLOCKLINE_SESSION = "last_blockline_session";
        private const int _GLOBAL_MAX_BLOCKS_PER_LINE = 100;

        /// <summary>
        /// Creates a new line of blocks with the defined number of blocks per line,
        /// and the defined prefab selection stored.
        /// </summary>
        public void CreateBlockLine()
        {
            CreateBlockLine(0);
        }

        /// <summary>
        /// Creates a new line of blocks with the defined number of blocks per line,
        /// and the defined prefab selection stored.
        /// </summary>
        public void CreateBlockLine(float delay)
        {
            CreateBlockLine(BlocksPerLine, _currentBlockPrefabPool, delay);
        }

        /// <summary>
        /// Creates a line of blocks with the given amount of blocks.
        /// </summary>
        /// <param name="blocksPerLine">How many blocks the line will have, including the end block.</param>
        /// <param name="blockSelection">The selection of Blocks to randomly choose how the line will be created.</param>
        public void CreateBlockLine(int blocksPerLine, List<BlockCreationMeta> blockSelection, float delay)
        {
            if (blockSelection == null)
            {
                blockSelection = new List<BlockCreationMeta>();
            }

            try
            {
                Dictionary<BlockMeta, GameObject> blocksToInstantiate = new Dictionary<BlockMeta, GameObject>();
                // Pass one fewer than blocksPerLine because the last slot always holds the end
                // block, which never comes from the pool. With blocksPerLine of 5, the batch asks
                // for 4 normal entries.
                List<BlockCreationMeta> blockBatch = GetRandomizedBlockListToInstantiate(blockSelection, blocksPerLine - 1);

                // The loop runs over every slot, but a slot whose batch entry is missing or null
                // adds nothing, so the built line can hold fewer normal blocks than requested.
                for (int i = 0; i < blocksPerLine; i++)
                {
                    // If we are still counting the necessary normal blocks, just
                    // create one of several normal blocks.
                    if (i < blocksPerLine - 1)
                    {
                        // This roll is never read below; the batch order comes from the shuffle in
                        // GetRandomizedBlockListToInstantiate instead.
                        float currentBlockChance = Random.Range(0f, 1f);
                        BlockCreationMeta bcm = null;
                        try
                        {
                            bcm = blockBatch[i];
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("BlockLineManager => Requested a CreationMeta that is out of index. Cause: " + e.Message + "\n" + e.StackTrace);
                            bcm = null;
                        }

                        if (bcm != null)
                        {


                            // Create a Meta to hold some Block's configuration and create it
                            // in the given position in the 2D space.
                            BlockMeta meta = new BlockMeta();
                            meta.Colorize = bcm.Colorize;
                            if (meta.Colorize)
                            {
                                if (bcm.ColorizeMethod == ColorizeMethod.AUTO)
                                {
                                    meta.BlockColor = GetNextColorFromPattern();
                                }
                                else
                                {
                                    meta.BlockColor = bcm.ColorToApply;
                                }
                            }

                            Block blockToAdd = bcm.BlockPrefab.GetComponentInChildren<Block>();
                            // bcm is a copy made by GetRandomizedBlockListToInstantiate, so this
                            // increment changes only the copy and not the pool entry.
                            bcm.CreatedBlocks++;

                            if (!blockToAdd)
                            {
                                throw new NullReferenceException("A prefab is null");
                            }

                            meta.BlockType = blockToAdd.IDType;
                            // Level scaling applies only to blocks with no modifiers; a block with
                            // any modifier keeps its InitialHP. With InitialHP 100, level 4 and
                            // 0.025, HP is 100 + 4 * 0.025 * 100 = 110.
                            meta.BlockHP = blockToAdd.InitialHP + (blockToAdd.Modifiers.Count == 0 ? CurrentLevel * BlockHPIncreasePercent * blockToAdd.InitialHP : 0);
                            // BlockMeta uses reference equality as a dictionary key, so each new
                            // meta is a distinct key, and iteration later follows insertion order
                            // as long as nothing is removed.
                            blocksToInstantiate.Add(meta, bcm.BlockPrefab);
                        }
                    }
                    else // Otherwise, add the Ending Block
                    {
                        // The end block is always placed last, always colorized with
                        // EndBlockColor, and scaled by level under the same rule as normal blocks.
                        BlockMeta meta = new BlockMeta();
                        Block ebs = EndBlockPrefab.GetComponentInChildren<Block>();
                        meta.BlockType = ebs.IDType;
                        meta.Colorize = true;
                        meta.BlockColor = EndBlockColor;
                        meta.BlockHP = ebs.InitialHP + (ebs.Modifiers.Count == 0 ? CurrentLevel * BlockHPIncreasePercent * ebs.InitialHP : 0);
                        blocksToInstantiate.Add(meta, EndBlockPrefab);
                    }
                }

                // The old line is cleared only after the new batch has been built without
                // throwing, so a failure above leaves the current line in place. This also stops
                // running coroutines, including a pending alignment or a previous instantiation.
                DestroyBlockLine();
                // Instantiation is deferred, so CurrentLineBlocksCount stays at 0 until the delay
                // has passed.
                StartCoroutine(InstantiateBlocks(delay, blocksToInstantiate));
            }
            catch (Exception e)
            {
                Debug.LogError("BlockLineManager => Unable to prepare block batch for instantiation. Cause: " + e.Message + "\n" + e.StackTrace);
            }
        }

        /// <summary>
        /// Destroys all blocks at the current block line.
        /// </summary>
        public void DestroyBlockLine()
        {
            foreach (var block in _currentBlocks)
            {
                if (block != null)
                {
                    Destroy(block.gameObject);
                }
            }

            // This stops every coroutine on this manager, including alignments that are still
            // waiting, so none of them moves blocks that are about to be replaced.
            StopAllCoroutines();

            foreach (var block in _currentBlockPrefabPool)
            {
                // Resetting the counters restores each pool entry's MaxBlocksPerLine allowance for
                // the next line.
                block.CreatedBlocks = 0;
            }

            _currentBlocks.Clear();
        }

        /// <summary>
        /// Aligns the current block line so the block's position match
        /// the camera's position adjustments.
        /// </summary>
        public void AlignLine(float delay)
        {
            // Block align animations are made using DOTween.
            // Make sure no DOTween animation is being played before start a new one.
            foreach (var block in _currentBlocks)
            {
                if (block != null)
                {
                    block.ClearAnimation();
                }
            }
            // The delay argument is not used; the wait always comes from LineAlignmentDelay.
            StartCoroutine(DoLineAlignment(LineAlignmentDelay, LineAlignmentSpeed));
        }

        private void Awake()
        {
            // Assigning 0 through the setter builds the starting pool and colour pattern, because
            // _currentLevel begins at -1 and so differs. With an empty Levels list, the level
            // stays 0.
            CurrentLevel = 0;

            // Need to explicity pass the prefab name because the prefabs may already be active in scene before the Manager Awake.
            _allLoadedBlocks = Resources.LoadAll<Block>(BlocksResourcesFolder).ToList();

            if (_allLoadedBlocks.Count == 0)
            {
                Debug.LogWarning("BlockLineManager => No Blocks found at the given Resources folder at: " + BlocksResourcesFolder + ". Restore functionality might not work.");
            }
        }

        void Start()
        {
            if (!BlockLineContainer)
            {
                BlockLineContainer = transform;
            }
        }

        private void Update()
        {
            // Rotation and orientation are reapplied only when the camera mode changes. Setting
            // _currentCameraSwitch to -1 elsewhere forces a reapply on the next frame.
            if (_currentCameraSwitch != CameraManager.CameraMode)
            {
                if (BlockLineContainer)
                {
                    // RightSide turns the line -90 degrees about Z; any other mode leaves it
                    // unrotated.
                    BlockLineContainer.transform.eulerAngles = new Vector3(0, 0, CameraManager.CameraMode == CameraMode.RightSide ? -90 : 0);
                }
                foreach (var block in _currentBlocks)
                {
                    if (block)
                    {
                        block.Orientate(CameraSwitchBlockAlignment);
                    }
                }

                _currentCameraSwitch = CameraManager.CameraMode;
            }
        }

        private void OnApplicationQuit()
        {
            // Only blocks that still exist and are not destroyed are saved. If none remain,
            // nothing is written, and any earlier saved session stays in place.
            var cBlocks = _currentBlocks.Where(c => c != null && !c.IsDestroyed).ToList();
            if (cBlocks.Count > 0)
            {

                BlockLineSession session = new BlockLineSession();
                foreach (var block in cBlocks)
                {
                    BlockMeta meta = new BlockMeta();
                    meta.BlockType = block.IDType;
                    // Restored blocks always get back their own colour, before any damage tint,
                    // whatever their colorize setting was; Start tints them again for their HP.
                    meta.Colorize = true;
                    meta.BlockColor = block.InitialColor;
                    meta.BlockHP = block.CurrentHP;
                    meta.BlockMaxHP = block.MaxHP;

                    // The initial HP modifier is disabled on restore so the saved HP is not
                    // modified again.
                    meta.DisabledModifiers.Add(Block.BlockModifierTypes.InitialHPModifier.ToString());

                    session.BlockMetas.Add(meta);
                }

                PlayerPrefs.SetString(_LAST_BLOCKLINE_SESSION, JsonUtility.ToJson(session));
            }
        }

        /// <summary>
        /// Instantiates the selected blocks to create a block line. The system can potentially choose
        /// which block to create according to the Manager level probabilities.
        /// </summary>
        /// <param name="blocksToInstantiate">The blocks to be instantiated. This includes the end block of the line</param>
        /// <returns></returns>
        private IEnumerator InstantiateBlocks(float delay, Dictionary<BlockMeta, GameObject> blocksToInstantiate)
        {

            // Wait for the given delay to start the instantiating process
            yield return new WaitForSeconds(delay);

            // A saved session replaces the freshly generated line entirely, and it does this only
            // after the delay has passed.
            TryRecoverBlockLine(ref blocksToInstantiate);

            Vector3 position = Vector3.zero;
            bool SetNoDamage = false;
            foreach (var blockMeta in blocksToInstantiate)
            {
                // Restored entries use the prefab found by IDType among the loaded Resources
                // blocks, not the prefab the line was built from.
                Block block = Instantiate(blockMeta.Value).GetComponentInChildren<Block>();
                block.InitialHP = blockMeta.Key.BlockHP;
                // BlockMaxHP stays -1 for freshly generated blocks; only restored blocks carry a
                // saved maximum.
                block.MaxHP = blockMeta.Key.BlockMaxHP;

                if (blockMeta.Key.Colorize)
                {
                    block.Color = blockMeta.Key.BlockColor;
                }

                foreach (var blockMod in blockMeta.Key.DisabledModifiers)
                {
                    // Parsing ignores case and throws on a name the enum does not contain, which
                    // aborts the rest of this coroutine.
                    Block.BlockModifierTypes bmodType = (Block.BlockModifierTypes)Enum.Parse(typeof(Block.BlockModifierTypes), blockMod, true);
                    if (!block.ModifiersToDisable.Contains(bmodType))
                    {
                        block.ModifiersToDisable.Add(bmodType);
                    }
                }

                block.transform.SetParent(BlockLineContainer);
                block.transform.localRotation = Quaternion.identity;
                block.gameObject.transform.localPosition = position;
                block.OnBlockCreation += Block_OnBlockCreation;
                block.OnSubBlockCreation += Block_OnSubBlockCreation;
                block.OnBlockHPRunOut += Block_OnBlockHPRunOut;
                block.OnBlockDestroy += Block_OnBlockDestroy;
                // Only the first block in the line can take damage. Each later block is unlocked
                // when the block before it is destroyed.
                block.NoDamage = SetNoDamage;
                SetNoDamage = true;

                _currentBlocks.Add(block);
                // Blocks are laid out along local +X, one DistanceBetweenBlocks apart. With a
                // spacing of 2.5, four blocks sit at 0, 2.5, 5 and 7.5.
                position += Vector3.right * DistanceBetweenBlocks;
            }

            // This forces Update to rotate the container and orient the new blocks on the next
            // frame.
            _currentCameraSwitch = -1;

            if (_onLineCreation != null)
            {
                _onLineCreation(this, _currentBlocks.FirstOrDefault());
            }
        }

        /// <summary>
        /// Creates a random block list to be created based on the given selection and block count.
        /// </summary>
        /// <param name="blockSelection">The block selection to prepare.</param>
        /// <param name="blockCount">The amount of blocks that should be created.</param>
        /// <returns></returns>
        private List<BlockCreationMeta> GetRandomizedBlockListToInstantiate(List<BlockCreationMeta> blockSelection, int blockCount)
        {
            // Each slot is drawn by CreationRate among the entries still under their cap (see
            // GetRandomPoolWithRange), so an entry with rate 0 never appears. Sorting by
            // MaxBlocksPerLine only orders the ranges.
            List<BlockCreationMeta> sortedQuery = blockSelection.OrderBy(b => b.MaxBlocksPerLine).ToList();

            List<BlockCreationMeta> blocksToInstantiate = new List<BlockCreationMeta>();
            for (int i = 0; i < blockCount; i++)
            {
                // Once every entry has reached its cap, or those left have rate 0, no more entries
                // are added, so the list can be shorter than blockCount. The chosen range is the
                // last non-empty one starting at or below the roll.
                float chance = Random.Range(0f, 1f);
                var block = GetRandomPoolWithRange(sortedQuery).Where(r => r.Value.Max > r.Value.Min)
                    .LastOrDefault(r => r.Value.Min <= chance).Key;
                if (block != null)
                {
                    BlockCreationMeta meta = new BlockCreationMeta();
                    meta.BlockPrefab = block.BlockPrefab;
                    meta.Colorize = block.Colorize;
                    meta.ColorizeMethod = block.ColorizeMethod;
                    meta.ColorToApply = block.ColorToApply;
                    meta.CreatedBlocks = block.CreatedBlocks;
                    meta.CreationRate = block.CreationRate;
                    meta.MaxBlocksPerLine = block.MaxBlocksPerLine;

                    blocksToInstantiate.Add(meta);
                    // This counts against the pool entry itself so the cap holds across this loop.
                    // DestroyBlockLine later resets the count.
                    block.CreatedBlocks++;
                }
            }

            blocksToInstantiate.Shuffle();

            return blocksToInstantiate;
        }

        /// <summary>
        /// Prepares a pool for instantiation, executing the commands defined in the function parameters.
        /// </summary>
        /// <param name="blockSelection"></param>
        /// <returns></returns>
        private Dictionary<BlockCreationMeta, Range> GetRandomPoolWithRange(List<BlockCreationMeta> blockSelection)
        {
            Dictionary<BlockCreationMeta, Range> ranges = new Dictionary<BlockCreationMeta, Range>();

            if (blockSelection == null)
            {
                Debug.LogError("BlockLineManager => A null argument was given for blockSelection");
                return ranges;
            }

            // Only entries still under their cap share the weight. When that total is 0, each
            // range bound becomes NaN or infinite.
            float cummulativeWeight = blockSelection.Where(cm => cm.CreatedBlocks < cm.MaxBlocksPerLine).Sum(meta => meta.CreationRate);
            float startRange = 0;
            foreach (var meta in blockSelection)
            {
                if (meta.CreatedBlocks < meta.MaxBlocksPerLine)
                {
                    // Each entry's range is its share of the total weight. With rates 1 and 3, the
                    // ranges are 0 to 0.25 and 0.25 to 1.
                    float endRange = startRange + meta.CreationRate / cummulativeWeight;
                    ranges.Add(meta, new Range(startRange, endRange));
                    startRange = endRange;
                }
            }

            return ranges;
        }

        private Color GetNextColorFromPattern()
        {
            Color pC = Color.white;

            try
            {
                // The index wraps around before it is read, so the pattern cycles. With an empty
                // pattern, the modulo throws and the colour falls back to white.
                _currentBlockColorsPatternIndex = _currentBlockColorsPatternIndex % _currentBlockColorsPattern.Count;
                pC = _currentBlockColorsPattern[_currentBlockColorsPatternIndex];
                _currentBlockColorsPatternIndex++;
            }
            catch (Exception e)
            {
                Debug.LogError("BlockLineManager => Error while getting next color from Pattern. Cause: " + e.Message + "\n" + e.StackTrace);
            }

            return pC;
        }

        private void TryRecoverBlockLine(ref Dictionary<BlockMeta, GameObject> blocksToInstantiate)
        {
            if (PlayerPrefs.HasKey(_LAST_BLOCKLINE_SESSION))
            {
                var lbs = PlayerPrefs.GetString(_LAST_BLOCKLINE_SESSION, string.Empty);
                // When no blocks were loaded from Resources, the saved session is dropped without
                // being restored.
                if (!string.IsNullOrEmpty(lbs) && _allLoadedBlocks.Count > 0)
                {
                    BlockLineSession session = JsonUtility.FromJson<BlockLineSession>(lbs);
                    blocksToInstantiate.Clear();
                    foreach (var meta in session.BlockMetas)
                    {
                        var mGo = _allLoadedBlocks.Where(b => b.IDType == meta.BlockType).Select(b => b.gameObject).FirstOrDefault();
                        if (mGo)
                        {
                            blocksToInstantiate.Add(meta, mGo);
                        }
                    }
                }

                // The key is deleted whether or not the restore happened, so a session is used at
                // most once.
                PlayerPrefs.DeleteKey(_LAST_BLOCKLINE_SESSION);
            }
        }

        private void UpdateSettingsToCurrentLevel()
        {
            try
            {
                _currentBlockPrefabPool.Clear();
                BlockCreationMeta normalBlockMeta = new BlockCreationMeta();
                normalBlockMeta.BlockPrefab = NormalBlockPrefab;
                normalBlockMeta.Colorize = true;
                normalBlockMeta.ColorizeMethod = ColorizeMethod.AUTO;
                normalBlockMeta.CreationRate = 1;
                // The normal block has a cap of 100, so it can fill any line whose other entries
                // have reached their caps.
                normalBlockMeta.MaxBlocksPerLine = _GLOBAL_MAX_BLOCKS_PER_LINE;
                normalBlockMeta.CreatedBlocks = 0;
                _currentBlockPrefabPool.Add(normalBlockMeta);

                _currentBlockColorsPattern.Clear();
                // NormalBlockColor is the single pattern colour only when the level defines no
                // pattern of its own.
                _currentBlockColorsPattern.Add(NormalBlockColor);

                if (CurrentLevel < Levels.Count)
                {
                    if (Levels[CurrentLevel].BlockColorsPattern.Count > 0)
                    {
                        _currentBlockColorsPattern.Clear();
                        _currentBlockColorsPattern = new List<Color>(Levels[CurrentLevel].BlockColorsPattern);
                    }
                    // The level's BlocksPerLine overrides the value set in the inspector.
                    BlocksPerLine = Levels[CurrentLevel].BlocksPerLine;
                }

                if (BlockPoolLevelAdditionMode == BlockPoolLevelAdditionModes.AddLevelBlocksToPool)
                {
                    // Add Level Blocks to Pool from every Level up to the current one
                    for (int i = 0; i < Levels.Count; i++)
                    {
                        // The level entries are added by reference. Resetting CreatedBlocks here
                        // also resets them for any other pool that shares them.
                        foreach (var poolElement in Levels[i].BlocksToAddToPool)
                        {
                            poolElement.CreatedBlocks = 0;
                            _currentBlockPrefabPool.Add(poolElement);
                        }

                        // The break comes after the add, so the current level's entries are
                        // included. Levels 0 through CurrentLevel all contribute.
                        if (i == CurrentLevel)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // Clone pool only from current level.
                    foreach (var poolElement in Levels[CurrentLevel].BlocksToAddToPool)
                    {
                        poolElement.CreatedBlocks = 0;
                        _currentBlockPrefabPool.Add(poolElement);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("BlockLineManager => Unable to process level update. Cause: " + e.Message + "\n" + e.StackTrace);
            }

        }

        /// <summary>
        /// Change the block instance reference when the parent block has spawned a
        /// sub block.
        /// </summary>
        /// <param name="sender">The block using the sub block's functionality.</param>
        /// <param name="subBlock">The sub block that has been created from sender's interaction.</param>
        private void Block_OnSubBlockCreation(Block sender, Block subBlock)
        {
            // The sub block takes the sender's slot, so its line order and its NoDamage unlocking
            // stay the same.
            if (_currentBlocks.Contains(sender) && !_currentBlocks.Contains(subBlock))
            {
                int blockIndex = _currentBlocks.IndexOf(sender);
                _currentBlocks.Remove(sender);
                _currentBlocks.Insert(blockIndex, subBlock);
                subBlock.OnBlockCreation += Block_OnBlockCreation;
                subBlock.OnBlockDestroy += Block_OnBlockDestroy;
                subBlock.OnBlockHPRunOut += Block_OnBlockHPRunOut;
                subBlock.OnSubBlockCreation += Block_OnSubBlockCreation;

                // The sub block receives the same level scaling as a block built for the line,
                // under the same no-modifier rule.
                subBlock.InitialHP += subBlock.Modifiers.Count == 0 ? CurrentLevel * BlockHPIncreasePercent * subBlock.InitialHP : 0;
                _currentCameraSwitch = -1;
            }
        }

        private void Block_OnBlockDestroy(Block sender)
        {
            // Alignment starts before the events fire, but it waits LineAlignmentDelay before
            // moving any block.
            AlignLine(LineAlignmentDelay);
            int senderIndex = _currentBlocks.IndexOf(sender);
            if (senderIndex >= 0)
            {
                senderIndex++;
                if (senderIndex < _currentBlocks.Count)
                {
                    // This unlocks the next block in line order so it can take damage.
                    _currentBlocks[senderIndex].NoDamage = false;
                }
            }


            if (_onBlockDestroy != null)
            {
                _onBlockDestroy(this, sender);
            }


            // Since sender is destroyed, the CurrentBlocks list doesn't exists anymore, so we need to check the content it has and see if the count is equal to 0 for the BlockEvent "All Blocks are Destroyed" triggered.
            List<Block> availableBlocks = _currentBlocks.Where(b => b != null && !b.IsDestroyed).ToList();
            // The all-destroyed event fires only after the per-block event, and only when no live
            // block remains.
            if (availableBlocks.Count == 0 && _onAllBlocksDestroy != null)
            {
                _onAllBlocksDestroy(this, sender);
            }
        }

        private void Block_OnBlockHPRunOut(Block sender)
        {
        }

        private void Block_OnBlockCreation(Block sender)
        {
        }


        /// <summary>
        /// Aligns the blocks at the given coordinates axis (x or z depending on 2D or 3D modes).
        /// </summary>
        /// <param name="delay">The amount of time the coroutine should wait before execute.</param>
        /// <param name="speed">The speed the animation will occur.</param>
        private IEnumerator DoLineAlignment(float delay, float speed)
        {
            yield return new WaitForSeconds(delay);
            foreach (var block in _currentBlocks)
            {
                if (block != null)
                {
                    // An inverted distance between blocks is needed to do this alignment with vectors and DOTween, since
                    // these coordinates are directionals instead of position based coordinates.
                    block.Move(Vector3.left * DistanceBetweenBlocks, speed);
                }
            }
        }
    }
}
