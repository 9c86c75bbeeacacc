/*
 * Rescales the cell markup and markers of the selected video's frames from an old grid to a new
 * one on a thread-pool thread, while ApiHelper.MarkupResizer shows progress. The constructor turns
 * video and cell sizes into grid sizes. Start queues ResizeDefinition, which appends one rebuilt
 * frame per source frame to the list given to the constructor. End then raises EndProgressEvent
 * with that list as sender. The source frames are only read.
 */
using System;
using System.Windows.Threading;
using System.Linq;
using System.ComponentModel;
using Calmeno.Markup;
using Calmeno.Editor.ViewModel;
using System.Threading;
using Calmeno.Api;

namespace Calmeno.Editor.Commands
{
    public class MarkupResize
    {
        public int _oldGridSizeX;
        public int _oldGridSizeY;
        public int _oldCellSize;

        public int _newGridSizeX;
        public int _newGridSizeY;
        public int _newCellSize;
        

        public uint _newVideoWidth;
        public uint _newVideoHeight;

        public uint _oldVideoWidth;
        public uint _oldVideoHeight;

        public FrameList _newMarkupFrame;

        public event EventHandler EndProgressEvent;

        /// <summary>
        /// Grid sizes are video size divided by cell size with integer division: 1280x720 at cell
        /// 16 gives an 80x45 grid, and 1920x1080 at 16 gives 120x67. A cell size of 0 throws
        /// DivideByZeroException.
        /// </summary>
        public MarkupResize (FrameList newMarkupFrame, uint oldVideoWidth, uint oldVideoHeight, int oldCellSize,  uint newVideoWidth, uint newVideoHeight, int newCellSize)
        {
            _newMarkupFrame = newMarkupFrame;
            _oldGridSizeX = (int)((long)oldVideoWidth / oldCellSize);
            _oldGridSizeY = (int)((long)oldVideoHeight / oldCellSize);
            _oldCellSize = oldCellSize;
            _newGridSizeX = (int)((long)newVideoWidth / newCellSize);
            _newGridSizeY = (int)((long)newVideoHeight / newCellSize);
            _newCellSize = newCellSize;
            _newVideoWidth = newVideoWidth;
            _newVideoHeight = newVideoHeight;
            _oldVideoWidth = oldVideoWidth;
            _oldVideoHeight=oldVideoHeight;
        }

        public void Start()
        {
            // The work is queued before the dialog is shown, and this method returns without
            // waiting for it.
            ThreadPool.QueueUserWorkItem(ResizeDefinition, this);
            ApiHelper.MarkupResizer.Show("Markup resize...", true, true);
        }

        public void End()
        {
            // The sender is the result list and the event args are null. When reached from
            // ResizeDefinition, this runs on the thread-pool thread.
            if (EndProgressEvent != null)
            {
                EndProgressEvent(_newMarkupFrame, null);
            }
        }

        public static void ResizeDefinition(object markupResize)
        {
            MarkupResize componentsMarkupResize = (MarkupResize)markupResize;
            // An old grid size of zero skips all work and every dialog call, but End still fires
            // with the list unchanged.
            if (componentsMarkupResize._oldGridSizeX > 0 && componentsMarkupResize._oldGridSizeY > 0)
            {
                MarkupMatrix previousFrameMarkupMatrix = new MarkupMatrix(componentsMarkupResize._oldGridSizeX, componentsMarkupResize._oldGridSizeY);
                // This is a deferred ordered query, so each Count() call below runs the ordering
                // again over the current Frames.
                var videoFrames = from frame in AvsProject.CurrentProject.Videos.SelectedItem.Frames
                                  orderby frame.StartVideoFrame ascending
                                  select frame;
                // dx and dy are how many new-video pixels one old cell spans; with the sizes
                // above, 1920/80 and 1080/45 both give 24.
                double dx = componentsMarkupResize._newVideoWidth * 1.0 / (componentsMarkupResize._oldGridSizeX * 1.0);
                double dy = componentsMarkupResize._newVideoHeight * 1.0 / (componentsMarkupResize._oldGridSizeY * 1.0);

                double progressMarkup = 0.0;

                Frame prewFrame = new Frame();
                Frame currentFram = new Frame();
                ObjectMapList currentObjectMapList = new ObjectMapList();

                int processedFrames = 0;

                foreach (Frame video_frame in videoFrames)
                {
                    currentFram = new Frame();
                    currentFram.StartVideoFrame = video_frame.StartVideoFrame;
                    currentFram.CountVideoFrames = video_frame.CountVideoFrames;

                    // A frame equal to the previous source frame skips decoding and reuses
                    // currentObjectMapList from the last recomputed frame. The first frame is
                    // compared against an empty Frame.
                    bool isMatrixPrewEqualCurrent = CodingMarkupFrames.CompareFrames(prewFrame, video_frame);
                    if (!isMatrixPrewEqualCurrent)
                    {
                        previousFrameMarkupMatrix.Clear();

                        previousFrameMarkupMatrix.Decode(video_frame.ObjectMapList);

                        MarkupMatrix currentFrameMarkupMatrix = new MarkupMatrix(componentsMarkupResize._newGridSizeX, componentsMarkupResize._newGridSizeY);
                        currentFrameMarkupMatrix.CellSize = componentsMarkupResize._newCellSize;

                        double dcx ;
                        double dcy;
                        // The sampling step is the smaller of one old cell's span and the new cell
                        // size, so every new cell along a row or column gets at least one sample.
                        if (dx <= componentsMarkupResize._newCellSize)
                        {
                            dcx = dx;
                        }
                        else
                        {
                            dcx = componentsMarkupResize._newCellSize;
                        }
                        if (dy <= componentsMarkupResize._newCellSize) 
                        {
                            dcy = dy;
                        }
                        else 
                        {  
                            dcy = componentsMarkupResize._newCellSize;
                        }

                        double j = dcy / 2;
                        // Samples sit at step midpoints. The new cell comes from the sample's
                        // pixel position divided by the cell size, and the old cell from that
                        // position divided by dx or dy. With step 16 and dx 24, samples at 8, 24
                        // and 40 map to old cells 0, 1, 1 and new cells 0, 1, 2.
                        for (;j<componentsMarkupResize._newVideoHeight; j += dcy)
                        {
                            int py = (int)((j * 1.0) / (dy * 1.0));
                            int cy = (int)j / componentsMarkupResize._newCellSize;
                            if (cy < componentsMarkupResize._newGridSizeY)
                            {
                                if (py < componentsMarkupResize._oldGridSizeY)
                                {
                                    double i = dcx / 2;
                                    for (;(i<componentsMarkupResize._newVideoWidth); i += dcx) 
                                    {
                                        int px = (int)((i * 1.0) / (dx * 1.0));
                                        int cx = (int)i / componentsMarkupResize._newCellSize;
                                        if (cx < componentsMarkupResize._newGridSizeX)
                                        {
                                            if (px < componentsMarkupResize._oldGridSizeX)
                                            {
                                                // When an old cell spans fewer pixels than a new
                                                // cell, several samples land in one new cell. Only
                                                // non-zero old values are written, so an empty
                                                // sample cannot clear a value already set there.
                                                if (dx < componentsMarkupResize._newCellSize) 
                                                {
                                                    if (previousFrameMarkupMatrix[px, py]!=0)
                                                    {
                                                        currentFrameMarkupMatrix[cx, cy] = previousFrameMarkupMatrix[px, py];
                                                    }
                                                }
                                                else
                                                {
                                                    currentFrameMarkupMatrix[cx, cy] = previousFrameMarkupMatrix[px, py];
                                                }
                                            }
                                        }
                                    }
                                        
                                }
                            }
                        }


                        currentObjectMapList = currentFrameMarkupMatrix.Encode();
                        foreach (Marker marker in video_frame.ObjectMapList.Markers)
                        {
                            Marker newMarker = new Marker();
                            // Marker coordinates are scaled by dy or dx, divided by the new cell
                            // size and truncated to ushort: X 10 with dx 24 and cell 16 becomes
                            // 15.
                            newMarker.Y = (ushort)(((marker.Y * dy * 1.0) / (componentsMarkupResize._newCellSize*1.0)));
                            newMarker.X = (ushort)(((marker.X * dx * 1.0) / (componentsMarkupResize._newCellSize*1.0)));
                            newMarker.IdActiveObject = marker.IdActiveObject;
                            currentObjectMapList.Markers.Add(newMarker);
                        }
                        
                        // Progress counts the frames finished before this one and is reported only
                        // for frames that were recomputed.
                        progressMarkup = (processedFrames * 100.0) / videoFrames.Count();
                        ApiHelper.MarkupResizer.SetProgress(progressMarkup);
                    }

                    currentFram.ObjectMapList=new ObjectMapList(currentObjectMapList);
                    componentsMarkupResize._newMarkupFrame.Add(currentFram);
                    processedFrames++;

                    prewFrame=video_frame;

                    // Cancellation is checked after the frame is appended, so the list keeps every
                    // frame done so far. The dialog is still closed and End is still raised.
                    if (ApiHelper.MarkupResizer.IsCanceled)
                    {
                        break;
                    }
                }
                progressMarkup = (processedFrames * 100.0) / videoFrames.Count();
                ApiHelper.MarkupResizer.SetProgress(progressMarkup);
                ApiHelper.MarkupResizer.Close();
            }
            componentsMarkupResize.End();
        }

    }
}
