/*
 * User data for the fiction engine; both details hooks are empty, so nothing user-specific is
 * stored.
 */
using System.Xml.Serialization;

namespace EvleNex{
	public class UserFictionEngineData : UserActivityData {
        protected override void AddToDetailsNode(XMLNode node)
        {

        }

        protected override void FillWithDetailsNode(XMLNode node)
        {

        }
	}
}
