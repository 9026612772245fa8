namespace ps3tmapiInterface
{
    /// <summary>
    /// Values follow declaration order from 0; inserting a member shifts every later number.
    /// </summary>
    public enum DebugEvent
    {
        PROCESS_CREATE,
        PROCESS_EXIT,
        PROCESS_KILL,
        PPU_EXP_TRAP,
        PPU_EXP_PREV_INT,
        PPU_EXP_ALIGNMENT,
        PPU_EXP_ILL_INST,
        PPU_EXP_TEXT_HTAB_MISS,
        PPU_EXP_TEXT_SLB_MISS,
        PPU_EXP_DATA_HTAB_MISS,
        PPU_EXP_FLOAT,
        PPU_EXP_DATA_SLB_MISS,
        PPU_EXP_DABR_MATCH,
        PPU_EXP_STOP,
        PPU_EXP_STOP_INIT,
        PPU_THREAD_CREATE,
        PPU_THREAD_EXIT,
        SPU_THREAD_START,
        SPU_THREAD_STOP,
        SPU_THREAD_STOP_INIT,
        SPU_THREAD_GROUP_DESTROY,
        OVERLAY_LOAD,
        OVERLAY_UNLOAD,

    }

    public delegate void DebugEventEventHandler(object sender, DebugEventEventArgs e);
}
