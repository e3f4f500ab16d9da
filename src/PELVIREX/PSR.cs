/*
 * Adds two-finger rotation to PS: the angle of the finger-to-finger vector is stored at gesture
 * start, and on each later frame root is rotated about Z by the change in that angle.
 */
using UnityEngine;

namespace PELVIREX
{
    //Position , Rotation , Scale
    public class PSR : PS
    {
        float angle;
        //--------
        //virtual function implement
        protected override void OnWorkStart()
        {
            if (!oneFingerWorking)
                angle = Mathf.Atan2(dir.y, dir.x);
        }
        protected override void OnWorking()
        {
            base.OnWorking();
            if (!oneFingerWorking)
            {
                //for rotation
                float angle1 = Mathf.Atan2(dir1.y, dir1.x);
                // For example, a starting dir of (1,0) is 0 rad and a current one of (0,1) is π/2,
                // which gives 90 degrees.
                root.localEulerAngles = new Vector3(0, 0, Mathf.Rad2Deg * (angle1 - angle));
            }
        }
        protected override void OnViewReset()
        {
            element.localEulerAngles = Vector3.zero;
        }
        protected override void OnWorkEnd()
        {
            UniversalElements.Instance.pcsPCinfo.SetActive(false);
        }
    }
}
