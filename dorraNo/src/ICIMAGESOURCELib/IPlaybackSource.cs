namespace ICIMAGESOURCELib
{
    /// <summary>
    /// Bit flags: each member is a single bit, and a source reports what it offers as their OR. For
    /// example, START | STOP | END gives 0x02 | 0x10 | 0x80 = 0x92. Test a bit with &amp; rather
    /// than ==, since several are normally set together. No member uses 0x00020000 or 0x00040000.
    /// With no access modifier the enum is internal.
    /// </summary>
    [System.Flags]
    enum PlaybackCaps
    {
        /// <summary>
        /// The nine lowest bits, 0x001 to 0x100, are contiguous and together make 0x1FF. The
        /// members from 0x200 upward each carry their own note on what a source setting them
        /// provides.
        /// </summary>
        PLAYBACK_REQUIRED       = 0x00000001,
        PLAYBACK_START          = 0x00000002,
        PLAYBACK_PREVFRAME      = 0x00000004,
        PLAYBACK_PLAYBACK       = 0x00000008,
        PLAYBACK_STOP           = 0x00000010,
        PLAYBACK_PLAYFWD        = 0x00000020,
        PLAYBACK_NEXTFRAME      = 0x00000040,
        PLAYBACK_END            = 0x00000080,
        PLAYBACK_LOOP           = 0x00000100,

	    // if available, only the PLAYBACK_START & PLAYBACK_END should be selected
	    PLAYBACK_CHUNKSONLY     = 0x00000200,
    	
	    // if available, the GOTO command should be offered
	    PLAYBACK_GOTOTIME       = 0x00000400,
    	
	    // if available, the timeline buttons should be displayed
	    PLAYBACK_TIMELINE       = 0x00000800,
    	
	    // Playback system has access to raw individual frames
	    // and provides:
	    //
	    //   PLAY_GETFRAME: Get a single raw frame
	    //   PLAY_STARTAVISESSION: Starts an AVI playback system at the desired start date/time
	    //   PLAY_CLOSEAVISESSION: Stops the avi playback system.
	    //   PLAY_NEXTAVIFRAME: Get the next frame from the AVI playback system.
	    PLAYBACK_GETFRAME       = 0x00001000,

	    // Playback system supports the MAKE AVI function
	    PLAYBACK_MAKEAVI        = 0x00002000,

	    // Playback system supports audio
	    PLAYBACK_AUDIO_AVAILABLE = 0x00004000,

	    // Playback system supports enhancement
	    PLAYBACK_ENHANCE        = 0x00008000,
        
        // Playback system supports native AVI generation
        PLAYBACK_DUMPAVI        = 0x00010000,

	    // if available, the playback provides an indexation system from the backend
	    PLAYBACK_GAP_SKIPPING   = 0x00080000,

	    // send a callback to indicate moving temporally between frames at 100-millisecond intervals.
	    PLAYBACK_HIGH_FRAMERATE = 0x00100000,

	    // Playback system supports in-place zooming
	    PLAYBACK_INPLACE_ZOOMING = 0x00200000,	
    };


    /// <summary>
    /// Command codes for the image source. Each member has an explicit number, so the value, not
    /// the position, identifies the command. Moving a member is harmless, but renumbering one
    /// changes which command is sent. The numbers run from 1 to 71, then 73 and 74. No member has 0
    /// or 72.
    /// </summary>
    internal enum PlaybackCommand
    {
        // Loads a date
        PLAY_LOADDATE       = 1,

        // Starts "full screen" playback.
        PLAY_PLAY           = 2,

        // Stops playback, returns to screen
        PLAY_STOP           = 3,

        // Repositions the image to the very beginning of the chunk
        // timeline
        PLAY_FIRST          = 4,

        // Repositions the image to the very end of the chunk timeline
        PLAY_LAST           = 5,

        // Sets the playback speed.  Argument is a one-byte number that
        // indicates the (plus or minus) increase in playback speed (up to
        // 8 times).
        PLAY_SETSPEED       = 6,

        // Get the minute-by-minute timeline for the current date.
        PLAY_GETTIMELINE    = 7,

        // Gets the list of currently available recording days
        PLAY_ACTIVEDAYS     = 8,

        // Gets a map of active days for the current month
        PLAY_ACTIVEMONTH    = 9,

        // Advances one playback frame (5 fps), forwards.
        PLAY_NEXTFRAME      = 10,

        // Advance one playback frame (5 fps), backwards.
        PLAY_PREVFRAME      = 11,

        // Puts the playback in a VCR-pause mode and displays the frame
        // found at the time requested
        PLAY_GOTOTIME       = 12,

        // Sets playback looping.  0 = no looping, 1 = explicit repeat, 2 = slow burn
        PLAY_SETLOOPING     = 13,

        // Gets the watermark start date
        PLAY_GETSMARK       = 14,

        // Sets the watermark start date
        PLAY_SETSMARK       = 15,

        // Gets the watermark end date
        PLAY_GETFMARK       = 16,

        // Sets the watermark end date
        PLAY_SETFMARK       = 17,

        // If a mark in time was set, result in saving the end of
        // frame in that file.
        PLAY_SAVEFRAMECLIP  = 18,

        // Causes a single frame to be downloaded from the current playback system.
        PLAY_GETFRAME       = 19,

        // Starts an avi playback session.
        PLAY_STARTAVISESSION    = 20,

        // Closes an avi playback session.
        PLAY_CLOSEAVISESSION    = 21,

        // Next avi frame.
        PLAY_NEXTAVIFRAME       = 22,

        // Set just the current avi frame
        PLAY_GETAVIFRAME        = 23,

        // Tells the image engine to pass video commands to a wnd.
        PLAY_SETMSGWND      = 24,

        // Returns the timestamp of the next video frame.
        PLAY_FRAMETIME      = 25,

        // Starts backward playback.
        PLAY_BPLAY          = 26,

        // Sets whether at the end of or at the beginning of a looping playback, the engine
        // should loop still images.
        PLAY_SETLOOPSTILLS      = 27,

        PLAY_UPDATEINDEXES      = 28,

        // Sets visibility of system window (show/hide)
        PLAY_SETWINDOWSTATE     = 29,

        // Gets whether we are at the beginning or end of the timeline
        PLAY_GETENDSTATE        = 30,

        // For remote playback -- sets to a certain frame and number
        // only when we DO NOT have the TimeStampedImage playback object
        // to borrow the time (such as with iPeg, for example).
        PLAY_GOTOFRAME          = 31,

        // Gets the current frame index
        PLAY_GETFRAMEINDEX      = 32,

        // Gets the image count
        PLAY_GETIMAGECOUNT      = 33,

        // Special JPEG method
        PLAY_GETJPEGFRAME       = 34,

        // AVI version of above
        PLAY_GETAVITIME         = 35,

        // High-windows (greater than 24-hour periods) JPEG avis
        PLAY_GETJPEGAVIFRAME    = 36,

        // Enhancement of image requested
        PLAY_SETENHANCE         = 37,

        // Image colour adjustment
        PLAY_SETEADJUST         = 38,

        // Image gamma adjustment
        PLAY_SETEGAMMA          = 39,

        // Count of avi frames available
        PLAY_GETAVICOUNT        = 40,

        // Initiates the dump operation
        PLAY_DUMPAVI            = 41,

        // Returns the state of the dump (BUSY,4xDONE code, % complete)
        PLAY_AVIDUMPSTATE       = 42,

        // Cancels an avi extraction operation
        PLAY_CANCELAVI          = 43,

        // Add frame to cache -- acquire
        PLAY_ADDFRAME           = 44,

        // Tells proxy playback what image source to use.
        PLAY_SETPROXYSOURCE     = 45,

        // Tells playback to play until a certain time (forwards!)
        PLAY_PLAYUNTIL          = 46,

        // All-around playback synchronisation.  Issued after a timeline
        // date seeks its closest time.  including timestamped playback.
        PLAY_SYNCTIME           = 47,

        // Synchronise dates between playbacks.
        PLAY_SYNCDATE           = 48,

        // Synchronise directions.
        PLAY_SYNCSPEED          = 49,

        // Tells the playback to stop because it is reaching the limit.
        PLAY_CANNOTLOOP         = 50,

        // Asks a playback to get to its first timestamp or frame.
        SYNC_FIRST              = 51,

        // Asks a playback to get to its last timestamp or frame
        SYNC_LAST               = 52,

        // Obtains the playback direction (did it use the play buttons to get to that frame?)
        SYNC_DIRECTION          = 53,

        // Sets the playback direction.
        SET_DIRECTION           = 54,

        // Sync stop command.
        SYNC_STOP               = 55,

        // Sync previous command.
        SYNC_PREV               = 56,

        // Sync next command.
        SYNC_NEXT               = 57,

        // Set the button state (obsolete).
        PLAY_SETBUTTONSTATE     = 58,

        // Sync set button state.
        SYNC_SETBUTTONSTATE     = 59,

        // Set the milliseconds of the playback.
        PLAY_SETMILLISECS       = 60,

        // Give playback a feedback channel for keeping the GUI current
        PLAY_SETTIMEWND         = 61,

        // Gets the playback's synchronisation capabilities (valid ONLY when
        // received by a synchronised playback after a master playback has sent
        // a PLAY_SYNCCAPS command to it).
        PLAY_SYNCCAPS           = 62,

        // Tells the playback to skip gaps.
        PLAY_SETSKIPGAPS        = 63,

        // Sync version of SETMILLISECS.
        SYNC_SETMILLISECS       = 64,
        /// <summary>
        /// These three have no note of their own. By name they pair with PLAY_GOTOFRAME (31),
        /// PLAY_PLAY (2) and PLAY_BPLAY (26). This follows the way SYNC_SETMILLISECS (64) is
        /// described as the sync version of PLAY_SETMILLISECS (60).
        /// </summary>
        SYNC_GOTOFRAME          = 65,
        SYNC_PLAY               = 66,
        SYNC_BPLAY              = 67,

        // Tells what time was synchronised.
        SYNC_SYNCMILLISECS      = 68,

        // Tells the current date of the playback session
        PLAY_CURRENTDATE        = 69,

        // Go to next I Frame
        PLAY_NEXTIFRAME         = 70,

        // Go to Prev I frame
        PLAY_PREVIFRAME         = 71,

        // get current h264 frame
        PLAY_GETH264FRAME       = 73,

        // get frame rate
        PLAY_GETFRAMERATE       = 74,
};
} // namespace ICIMAGESOURCELib {
