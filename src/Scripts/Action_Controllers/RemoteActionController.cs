/*
 * Moves remote players' copies toward the position and yaw received into
 * playerManager.currentPosition and currentRotation. When a new position arrives, the copy jumps
 * part of the way there, scaled by reported latency plus Photon ping. Between updates it either
 * glides along the last moveDir at smoothSpeed or snaps to the received position. A
 * currentPosition of Vector3.zero is read as "nothing received yet."
 */
using UnityEngine;

namespace Prototype
{
    public class RemoteActionController : BaseActionController
    {
        public float smoothTime = 0.3f;
        private Vector3 smoothVelocity = Vector3.zero;
        public float ySmoothTime = 0.3f;
        public float smoothSpeed;
        private float yVelocity;
        private Vector3 lastPos;
        private Vector3 moveDir;

        protected override void OnUpdateIfAlive()
        {
            if (playerManager.currentPosition != Vector3.zero)
            {
                // Runs only when a new network position has arrived, so the latency jump happens
                // once per update.
                if (lastPos != playerManager.currentPosition)
                {
                    lastPos = playerManager.currentPosition;
                    moveDir = lastPos - transform.position;
                    // Example: latency 50 plus ping 100 gives 0.15 s × 4 = 0.6, so the copy covers
                    // 60% of the gap at once.
                    transform.position += moveDir * ((playerManager.currentLatency + PhotonNetwork.GetPing()) / 1000f) * 4; //ping in seconds
                }

                // Between 1 and 3 units while moving, neither branch runs and the copy holds still
                // until the next update.
                if (playerManager.isMoving && Vector3.Distance(transform.position, playerManager.currentPosition) < 1)
                {
                    //closing in on remote player position
                    transform.position += moveDir * Time.deltaTime * smoothSpeed;
                }
                else if (!playerManager.isMoving || Vector3.Distance(transform.position, playerManager.currentPosition) > 3)
                {
                    //moving away from remote player position
                    transform.position = playerManager.currentPosition;
                }
            }


            // SmoothDampAngle takes the short way around, e.g. from 350° to 10° it turns 20°
            // instead of 340°. yVelocity carries its velocity from frame to frame.
            float angle = Mathf.SmoothDampAngle(playerManager.rotationPivot.eulerAngles.y, playerManager.currentRotation, ref yVelocity, ySmoothTime);

            playerManager.rotationPivot.rotation = Quaternion.Euler(playerManager.rotationPivot.eulerAngles.x,
                angle,
                playerManager.rotationPivot.eulerAngles.z);
        }
    }

    /// <summary>
    /// Runner variant: uses 8 units both for gliding and for snapping, so exactly one branch always
    /// runs once a position has been received.
    /// </summary>
    public class RemoteRunnerActionController : BaseActionController
    {
        public float smoothTime = 0.3f;
        private Vector3 smoothVelocity = Vector3.zero;
        public float ySmoothTime = 0.3f;
        public float smoothSpeed;
        public float distancePrediction;
        private float yVelocity;
        private Vector3 lastPos;
        private Vector3 moveDir;
        private float t;

        protected override void OnUpdateIfAlive()
        {
            if (playerManager.currentPosition != Vector3.zero)
            {
                if (lastPos != playerManager.currentPosition)
                {
                    lastPos = playerManager.currentPosition;
                    moveDir = lastPos - transform.position;
                    transform.position += moveDir * ((playerManager.currentLatency + PhotonNetwork.GetPing()) / 1000f) * 4; //ping in seconds
                }

                if (playerManager.isMoving && Vector3.Distance(transform.position, playerManager.currentPosition) <= 8)
                {
                    //closing in on remote player position
                    transform.position += moveDir * Time.deltaTime * smoothSpeed;
                }
                else if (!playerManager.isMoving || Vector3.Distance(transform.position, playerManager.currentPosition) > 8)
                {
                    //moving away from remote player position
                    transform.position = playerManager.currentPosition;
                }
            }


            float angle = Mathf.SmoothDampAngle(playerManager.rotationPivot.eulerAngles.y, playerManager.currentRotation, ref yVelocity, ySmoothTime);

            playerManager.rotationPivot.rotation = Quaternion.Euler(playerManager.rotationPivot.eulerAngles.x,
                angle,
                playerManager.rotationPivot.eulerAngles.z);
        }
    }
}
