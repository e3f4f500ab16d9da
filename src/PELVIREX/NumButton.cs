/*
 * Page-number button: Init stores a GridContainer and page ID, and Click passes that ID to the
 * container's SetPage, so Init must run first.
 */
using UnityEngine;
using UnityEngine.UI;
using PELVIREX;

namespace PELVIREX
{
    //Using in PaginatorController
    public class NumButton : MonoBehaviour
    {
        GridContainer myConatiner;
        int myID;

        public void Init(GridContainer container, int id)
        {
            myConatiner = container;
            myID = id;
        }

        public void Click()
        {
            myConatiner.SetPage(myID, false, true);
        }
    }
}
