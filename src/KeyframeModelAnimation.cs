/*
 * Stores keyframes of position, rotation and time, and advances a clock to produce a pose between
 * the two keyframes around the current time, linearly for position and spherically for rotation.
 * Callers read Position and Rotation after each Update. With looping, the clock wraps by the last
 * keyframe's time; without it, the pose holds at the last keyframe.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace XNA4ModelAnimation
{
    public class ModelAnimationFrame
    {
        public Vector3 Position { get; private set; }
        public Quaternion Rotation { get; private set; }
        public TimeSpan Time { get; private set; }

        public ModelAnimationFrame(Vector3 Position, Quaternion Rotation, TimeSpan Time)
        {
            this.Position = Position;
            this.Rotation = Rotation;
            this.Time = Time;
        }
    }

    public class KeyframeModelAnimation
    {
        private List<ModelAnimationFrame> frames = new List<ModelAnimationFrame>();
        private TimeSpan elapsedTime = TimeSpan.FromSeconds(0.0f);
        private bool loop;

        public Vector3 Position { get; private set; }
        public Quaternion Rotation { get; private set; }

        public KeyframeModelAnimation(List<ModelAnimationFrame> Frames, bool Loop)
        {
            frames = Frames;
            loop = Loop;

            // The list must have at least one entry here, and the pose starts at the first
            // keyframe.
            Position = Frames[0].Position;
            Rotation = Frames[0].Rotation;
        }

        public void Update(TimeSpan Elapsed)
        {
            elapsedTime += Elapsed;

            var curr = elapsedTime;
            var max = frames[frames.Count - 1].Time;

            if (loop)
                while (curr > max)
                    curr -= max;
            else if (curr > max)
            {
                Position = frames[frames.Count - 1].Position;
                Rotation = frames[frames.Count - 1].Rotation;
                return;
            }

            // Finds the segment whose end time is at or after curr: with keyframes at 0, 1 and 3 s
            // and curr at 2 s, this stops at frame 1, so alpha = (2-1)/(3-1) = 0.5.
            int frame = 0;
            while (frames[frame + 1].Time < curr)
                ++frame;

            curr -= frames[frame].Time;
            float alpha = (float)(curr.TotalSeconds
                          / (frames[frame + 1].Time - frames[frame].Time).TotalSeconds);

            Position = Vector3.Lerp(frames[frame].Position, frames[frame + 1].Position, alpha);
            Rotation = Quaternion.Slerp(frames[frame].Rotation, frames[frame + 1].Rotation, alpha);
        }
    }
}
