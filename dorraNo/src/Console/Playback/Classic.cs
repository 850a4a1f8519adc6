/*
 * Plays back a day's still JPEG images from a root folder with one yyyyMMdd subfolder per day,
 * each holding an index.dat of 4-byte time records and the images those records name. Load reads
 * the index into a linked list in file order. A cursor node over that list marks the current
 * image, and updateCurrentIndex caches that image's bytes and Bitmap whenever Seek, SeekEnd, Time
 * or LoopCount moves the cursor. While playing, a Windows Forms timer steps the cursor either to
 * an end of the list or round a loop of the last LoopCount images. Video sequencing uses a
 * separate cursor between StartVideoSequence and EndVideoSequence and does not move the playback
 * position.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace dorraNo.Console.Playback
{
    /// <summary>
    /// Playback object designed for pre 3.2 firmwares with no video service integration.
    /// </summary>
    public class Classic : Playback
    {
        #region Variables
        /// <summary>
        /// Root folder; Load appends the date folder name to it directly, so it must already end
        /// with a separator, as GetPlaybackObject supplies.
        /// </summary>
        private string folder = string.Empty;
        private LinkedList<Index> indexes = new LinkedList<Index>();
        /// <summary>
        /// Cursor into indexes; it is null while the list is empty or before Load, and currentIndex
        /// is then a default Index instead of a copy of the node's Value.
        /// </summary>
        private LinkedListNode<Index> currentIndexNode = null;
        private Index currentIndex;
        /// <summary>
        /// Raw file bytes and decoded Bitmap of the current image, refreshed together by
        /// updateCurrentIndex.
        /// </summary>
        private byte[] lastImageData = null;
        private Image lastImage = null;

        private Timer playTimer = null;
        private PlaybackDirection playDirection;

        private int speed;
        /// <summary>
        /// Zero means plain playback; a value n above zero makes the timer cycle through the last n
        /// images.
        /// </summary>
        private uint loopCount;

        /// <summary>
        /// Video sequencing state, kept apart from currentIndexNode: videoCurrentNode walks forward
        /// until it equals videoEnd.
        /// </summary>
        private bool videoSequencing = false;
        private LinkedListNode<Index> videoCurrentNode = null;
        private Index videoCurrentIndex;
        private LinkedListNode<Index> videoEnd = null;
        #endregion

        #region Constructors
        public Classic(string folder)
            : base()
        {
            this.folder = folder;

            // A Windows Forms timer raises Tick on the UI thread's message loop, so tick handling
            // runs between other calls made on that thread.
            playTimer = new Timer();
            playTimer.Enabled = false;
            playTimer.Tick += new EventHandler(playTimer_Tick);

            // Speed 0 selects the middle entry of the speed table, a 250 ms interval.
            this.Speed = 0;
        }
        #endregion

        #region Properties
        public override PlaybackCapabilities Capabilities
        {
            get
            {
                // Looping and video sequencing are the optional features this class reports.
                PlaybackCapabilities capabilities = PlaybackCapabilities.None;
                capabilities |= PlaybackCapabilities.Looping;
                capabilities |= PlaybackCapabilities.VideoSequencing;
                return capabilities;
            }
        }

        public override void Load(DateTime date)
        {
            // Stop if playing.
            if (playTimer.Enabled)
            {
                // Stopping first raises Stopped(false) and keeps the timer from stepping while the
                // list is being replaced.
                this.Stop();
            }

            // Load index.
            this.OnLoadingStarted();
            // Only the date part is kept, so each record's time is added to that day's midnight.
            date = date.Date;
            indexes = new LinkedList<Index>();
            try
            {
                // A day with no folder leaves indexes empty through the DirectoryNotFoundException
                // caught below.
                string datefolder = folder + date.ToString("yyyyMMdd") + "/";
                Stream stream = new FileStream(datefolder + "index.dat", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                BinaryReader br = new BinaryReader(stream);
                try
                {
                    while (true)
                    {
                        // Each record is four bytes: hours, minutes, seconds and a fraction byte;
                        // a trailing record shorter than four bytes is dropped when a read hits
                        // end of stream.
                        byte hours = br.ReadByte();
                        byte minutes = br.ReadByte();
                        byte seconds = br.ReadByte();
                        byte fraction = br.ReadByte();
                        // The fraction also picks the file name's suffix character: 0 to 9 map to
                        // '0' to '9', and 10 upward map to 'a' onward, so 12 gives 'c'.
                        char suffix = (char)(fraction < 10 ? fraction + 48 : (fraction - 10) + 97);
                        Index index = new Index();
                        // The fraction is added as milliseconds, so records within the same second
                        // get distinct times; for 14:03:07 with fraction 2 the file name is the
                        // date digits followed by 1403072.jpg.
                        index.Time = date.Add(new TimeSpan(0, hours, minutes, seconds, fraction));
                        index.Suffix = fraction;
                        index.Filename = index.Time.ToString("yyyyMMddHHmmss") + suffix + ".jpg";
                        index.Path = datefolder + index.Filename;
                        indexes.AddLast(index);
                    }
                }
                catch (EndOfStreamException)
                {
                }
                // Reaching end of stream is the normal way out of the read loop above.
                br.Close();
                stream.Close();
            }
            catch (DirectoryNotFoundException)
            {
            }

            // Find current index.
            this.SeekEnd(PlaybackDirection.Backward);

            // By now SeekEnd(Backward) has put the cursor on the earliest image, or reset to
            // defaults if nothing loaded, and listeners are told to redraw from TimelineData.
            this.OnUpdateTimeline();
            this.OnLoadingFinished();
        }
        public override bool HasImages
        {
            get
            {
                return this.indexes.Count != 0;
            }
        }

        public override TimeSpan Time
        {
            get
            {
                // Before any image is selected, currentIndex is the default struct, whose Time is
                // DateTime.MinValue, so this returns zero.
                return this.currentIndex.Time.TimeOfDay;
            }
            set
            {
                // Picks the first image at or after value and falls back to the last image; with
                // images at 10:00 and 10:05, both 10:02 and 11:00 select 10:05.
                LinkedListNode<Index> i = this.indexes.First;
                while (i != null && i.Value.Time.TimeOfDay < value)
                {
                    i = i.Next;
                }
                if (i == null)
                {
                    i = this.indexes.Last;
                }
                this.currentIndexNode = i;
                this.updateCurrentIndex();
                // When a node exists, updateCurrentIndex has already raised NewTime, so it fires
                // twice; with an empty list this is the only NewTime, and it carries
                // DateTime.MinValue.
                this.OnNewTime(this.currentIndex.Time);
            }
        }
        public override DateTime FullTime
        {
            get
            {
                return this.currentIndex.Time;
            }
        }

        public override Size Size
        {
            get
            {
                // Size.Empty until an image has been decoded, and again after the list turns out
                // empty.
                if (this.lastImage != null)
                {
                    return this.lastImage.Size;
                }
                else
                {
                    return Size.Empty;
                }
            }
        }
        #endregion

        #region Methods
        public override void Play(PlaybackDirection direction)
        {
            // Only records the direction and starts the timer; frames advance on later ticks, the
            // first one Interval milliseconds later.
            this.playDirection = direction;
            this.playTimer.Enabled = true;
            this.OnPlaying(direction);
        }
        public override void Stop()
        {
            this.playTimer.Enabled = false;
            // false marks an explicit stop; the tick handler passes true when it halts at an end.
            this.OnStopped(false);
        }

        /// <summary>
        /// keyFrame is not used here. Each step stops at the list ends, so an excess count is
        /// absorbed: from the second of five images, Backward 3 lands on the first. The image is
        /// reloaded from disk even when the cursor did not move.
        /// </summary>
        public override void Seek(PlaybackDirection direction, bool keyFrame, uint count)
        {
            if (this.currentIndexNode != null)
            {
                for (int i = 0; i < count; i++)
                {
                    switch (direction)
                    {
                        case PlaybackDirection.Forward:
                            // Move to next image.
                            if (this.currentIndexNode != this.indexes.Last)
                            {
                                this.currentIndexNode = this.currentIndexNode.Next;
                            }
                            break;
                        case PlaybackDirection.Backward:
                            // Move to previous image.
                            if (this.currentIndexNode != this.indexes.First)
                            {
                                this.currentIndexNode = this.currentIndexNode.Previous;
                            }
                            break;
                    }
                }
            }
            this.updateCurrentIndex();
        }
        /// <summary>
        /// Forward selects the last image and Backward the first; with an empty list either choice
        /// leaves the cursor null and resets to defaults.
        /// </summary>
        public override void SeekEnd(PlaybackDirection direction)
        {
            switch (direction)
            {
                case PlaybackDirection.Forward:
                    this.currentIndexNode = this.indexes.Last;
                    break;
                case PlaybackDirection.Backward:
                    this.currentIndexNode = this.indexes.First;
                    break;
            }
            this.updateCurrentIndex();
        }

        private void playTimer_Tick(object sender, EventArgs e)
        {
            if (loopCount == 0)
            {
                // Without looping, each tick takes one step and halts on either end of the list
                // whatever the direction, so a one-image list stops on the first tick.
                this.Seek(playDirection);
                if (this.currentIndexNode == this.indexes.Last || this.currentIndexNode == this.indexes.First)
                {
                    this.playTimer.Enabled = false;
                    this.OnStopped(true);
                }
                return;
            }

            // When looping, play forward and, at the last frame, jump back loopCount - 1 frames to
            // replay the last loopCount images.
            if (this.currentIndexNode == this.indexes.Last)
            {
                // With images A to E and loopCount 3, the ticks show C, D, E, C, D, E; loopCount 1
                // keeps re-showing E. Looping never stops by itself.
                this.Seek(PlaybackDirection.Backward, this.loopCount - 1);
            }
            else
            {
                this.Seek(PlaybackDirection.Forward);
            }
        }

        private void updateCurrentIndex()
        {
            // Fallback default values.
            if (this.currentIndexNode == null)
            {
                // The empty array keeps GetImageData non-null, and the null image makes Size
                // report Size.Empty.
                this.currentIndex = new Index();
                this.lastImageData = new byte[0];
                this.lastImage = null;
                return;
            }

            this.currentIndex = this.currentIndexNode.Value;

            // Load the new image.
            using (Stream stream = new FileStream(this.currentIndex.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // The bytes are kept for GetImageData, and the Bitmap is then built from them.
                this.lastImageData = new byte[stream.Length];
                stream.Read(lastImageData, 0, (int)stream.Length);
            }
            // Bitmap needs its source stream to stay open for as long as the image is used, so the
            // MemoryStream is not disposed here.
            this.lastImage = new Bitmap(new MemoryStream(this.lastImageData));
            // Listeners get NewImage first, then NewTime with the frame's full date and time.
            this.OnNewImage();
            this.OnNewTime(this.currentIndex.Time);
        }
        public override bool IsAtEnd()
        {
            // With an empty list the cursor and both ends are null, so this reports true.
            return (this.currentIndexNode == this.indexes.Last || this.currentIndexNode == this.indexes.First);
        }
        public override bool IsAtEnd(PlaybackDirection direction)
        {
            return (direction == PlaybackDirection.Forward && this.currentIndexNode == this.indexes.Last ||
                direction == PlaybackDirection.Backward && this.currentIndexNode == this.indexes.First);
        }


        public override int Speed
        {
            get
            {
                return this.speed;
            }
            set
            {
                this.speed = value;
                // Speeds -4 to 4 (MinSpeed to MaxSpeed) map to timer intervals in ms: -4 gives
                // 1600 ms, and 3 or 4 give 10 ms. Values outside that range index past the table
                // and throw IndexOutOfRangeException.
                int[] speedTable = new int[] { 1600, 1300, 950, 600, 250, 150, 50, 10, 10 };
                this.playTimer.Interval = speedTable[value + 4];
            }
        }

        public override uint LoopCount
        {
            get
            {
                return this.loopCount;
            }
            set
            {
                this.loopCount = value;
                // A nonzero count puts the cursor at the start of the loop window, the last image
                // stepped back count - 1 times and clamped at the first image; setting 0 leaves
                // the cursor where it is.
                if (this.loopCount != 0)
                {
                    this.currentIndexNode = this.indexes.Last;
                    this.Seek(PlaybackDirection.Backward, this.loopCount - 1);
                }
            }
        }

        public override int[] TimelineData
        {
            get
            {
                // One bucket per minute of the day; an image at 13:45:30 adds to bucket 825.
                int[] timelineData = new int[1440];
                foreach (Index index in indexes)
                {
                    int minutes = (int)index.Time.TimeOfDay.TotalMinutes;
                    timelineData[minutes]++;
                }
                return timelineData;
            }
        }

        public override Image GetImage()
        {
            return this.lastImage;
        }
        public override byte[] GetImageData(ImageFormat format)
        {
            switch (format)
            {
                case ImageFormat.JPEG:
                    // The cached array itself is returned, not a copy.
                    return this.lastImageData;
                default:
                    throw new Exception("The " + format.ToString() + " image format is not supported.");
            }
        }
        #endregion

        #region VideoSequencing
        public override int StartVideoSequence(TimeSpan start, TimeSpan end)
        {
            // End moves one second later with its milliseconds dropped, so every image within the
            // end second is included: 10:00:05.300 becomes 10:00:06.
            end = new TimeSpan(end.Hours, end.Minutes, end.Seconds + 1);

            LinkedListNode<Index> startNode = indexes.First;
            while (startNode != null && startNode.Value.Time.TimeOfDay < start)
            {
                startNode = startNode.Next;
            }

            // If no image is at or after start, or the first such image is already past end, this
            // returns 0 without starting a sequence, and videoSequencing keeps its previous value.
            if (startNode == null)
            {
                return 0;
            }
            if (startNode.Value.Time.TimeOfDay >= end)
            {
                return 0;
            }

            LinkedListNode<Index> endNode = startNode;
            int numberOfFrames = 0;
            // Counts frames and leaves endNode on the first image past the range, then steps back
            // to the last image inside it, or to the list's last image if the walk ran off the
            // end. With images at :00, :03, :06 and :09, start :02 and end :06 (now :07), this
            // gives 2 frames, :03 to :06.
            while (endNode != null && endNode.Value.Time.TimeOfDay < end)
            {
                endNode = endNode.Next;
                numberOfFrames++;
            }
            if (endNode != null)
            {
                endNode = endNode.Previous;
            }
            if (endNode == null)
            {
                endNode = indexes.Last;
            }

            this.videoEnd = endNode;

            this.videoCurrentNode = startNode;
            this.videoCurrentIndex = this.videoCurrentNode.Value;

            this.videoSequencing = true;

            return numberOfFrames;
        }
        public override Bitmap GetVideoFrame()
        {
            if (!this.videoSequencing)
            {
                throw new Exception("Video sequencing has not been started.");
            }

            byte[] data;
            using (Stream stream = new FileStream(this.videoCurrentIndex.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                data = new byte[stream.Length];
                stream.Read(data, 0, (int)stream.Length);
            }
            // Each call reads the frame's file anew, and the returned Bitmap is the caller's to
            // dispose.
            return new Bitmap(new MemoryStream(data));
        }
        public override DateTime GetVideoTime()
        {
            if (!this.videoSequencing)
            {
                throw new Exception("Video sequencing has not been started.");
            }

            return this.videoCurrentIndex.Time;
        }
        public override bool NextVideoFrame()
        {
            if (!this.videoSequencing)
            {
                throw new Exception("Video sequencing has not been started.");
            }

            // videoEnd is the last frame in the range; the Next check also stops at the list's
            // tail.
            if (this.videoCurrentNode == this.videoEnd)
            {
                return false;
            }

            if (this.videoCurrentNode.Next == null)
            {
                return false;
            }

            this.videoCurrentNode = this.videoCurrentNode.Next;
            this.videoCurrentIndex = this.videoCurrentNode.Value;
            return true;
        }
        public override void EndVideoSequence()
        {
            if (!this.videoSequencing)
            {
                throw new Exception("Video sequencing has not been started.");
            }
            // videoEnd is left as it is and is replaced by the next StartVideoSequence.
            this.videoCurrentNode = null;
            this.videoSequencing = false;
        }
        /// <summary>
        /// A value type, so currentIndex and videoCurrentIndex hold copies of list entries; Suffix
        /// keeps the raw fraction byte that the file name's suffix character comes from.
        /// </summary>
        private struct Index
        {
            public DateTime Time;
            public byte Suffix;
            public string Filename;
            public string Path;
        }
        #endregion

        #region Additional Properties
        public override IEnumerable<DateTime> AvailableDates
        {
            get
            {
                List<DateTime> list = new List<DateTime>();
                // Subfolders named yyyyMMdd are returned as dates in ascending order, and any
                // other subfolder is skipped; GetDirectories throws if the root folder does not
                // exist.
                DirectoryInfo dirInfo = new DirectoryInfo(this.folder);
                foreach (DirectoryInfo folder in dirInfo.GetDirectories())
                {
                    DateTime date;
                    if (DateTime.TryParseExact(folder.Name, "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out date))
                    {
                        list.Add(date);
                    }
                }
                list.Sort();
                return list;
            }
        }
        #endregion
    }
}
