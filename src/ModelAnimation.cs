/*
 * Moves a pose from a start position and rotation to an end one over a fixed duration,
 * interpolating by the elapsed fraction of that duration. Each Update adds to the public
 * elapsedTime, so setting it back to zero restarts the motion.
 */
using System;
using Microsoft.Xna.Framework;

namespace XNA4ModelAnimation
{
    public class ModelAnimation
    {
        private Vector3 startPosition;
        private Vector3 endPosition;
        private Quaternion startQuaternion;
        private Quaternion endQuaternion;

        private TimeSpan duration;
        private bool loop;

        public Vector3 Position { get; private set; }
        public Quaternion Rotation { get; private set; }
        public TimeSpan elapsedTime = TimeSpan.FromSeconds(0.0f);

        public ModelAnimation(Vector3 StartPosition, Vector3 EndPosition, Quaternion StartQuaternion,
                              Quaternion EndQuaternion, TimeSpan Duration, bool Loop)
        {
            startPosition = StartPosition;
            endPosition = EndPosition;
            startQuaternion = StartQuaternion;
            endQuaternion = EndQuaternion;
            duration = Duration;
            loop = Loop;

            Position = startPosition;
            Rotation = startQuaternion;
        }

        public void Update(TimeSpan Elapsed)
        {
            elapsedTime += Elapsed;

            // Progress as a fraction of duration: 2.5 s over 2 s gives 1.25. Looping subtracts
            // whole cycles to get 0.25, otherwise the value clamps to 1 and the pose stays at the
            // end.
            var curr = (float)elapsedTime.TotalSeconds / (float)duration.TotalSeconds;
            if (loop)
                while (curr > 1)
                    --curr;
            else
                curr = MathHelper.Clamp(curr, 0, 1);

            Position = Vector3.Lerp(startPosition, endPosition, curr);
            Rotation = Quaternion.Slerp(startQuaternion, endQuaternion, curr);
        }
    }
}
