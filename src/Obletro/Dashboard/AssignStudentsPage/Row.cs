/*
 * Exposes the six text fields of one student/device table row, assigned in the Unity inspector, as
 * read-only properties so that code instantiating the row prefab can fill them in.
 */
using TMPro;
using UnityEngine;

namespace Obletro.Dashboard.AssignStudentsPage
{
    public class Row : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text studentText;
        public TMP_Text StudentText => studentText;
        [SerializeField]
        private TMP_Text classText;
        public TMP_Text ClassText => classText;
        [SerializeField]
        private TMP_Text vrIDText;
        public TMP_Text VRIDText => vrIDText;
        [SerializeField]
        private TMP_Text assignedToText;
        public TMP_Text AssignedToText => assignedToText;
        [SerializeField]
        private TMP_Text batteryText;

        public TMP_Text BatteryText => batteryText;
        [SerializeField]
        private TMP_Text onlineText;

        public TMP_Text OnlineText => onlineText;
    }
}
