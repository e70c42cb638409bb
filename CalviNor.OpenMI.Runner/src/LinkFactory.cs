using OpenMI.Standard;
using Oatc.OpenMI.Sdk.Backbone;

namespace CalviNor.OpenMI.Runner
{
    /// <summary>
    /// Builds OpenMI links between exchange items named by quantity and element set.
    /// </summary>
    public static class LinkFactory
    {
        private static int linkCount;

        /// <summary>
        /// Links the source's output item to the target's input item, with the data operations of the
        /// output item named in dataOperationIDs. Returns null when either item is not offered.
        /// </summary>
        public static ILink CreateLink(ILinkableComponent source, string sourceQuantity, string sourceElementSet,
            ILinkableComponent target, string targetQuantity, string targetElementSet, string[] dataOperationIDs)
        {
            IOutputExchangeItem output = null;
            for (int i = 0; i < source.OutputExchangeItemCount && output == null; i++)
            {
                IOutputExchangeItem item = source.GetOutputExchangeItem(i);
                if (item.Quantity.ID == sourceQuantity && item.ElementSet.ID == sourceElementSet) output = item;
            }

            IInputExchangeItem input = null;
            for (int i = 0; i < target.InputExchangeItemCount && input == null; i++)
            {
                IInputExchangeItem item = target.GetInputExchangeItem(i);
                if (item.Quantity.ID == targetQuantity && item.ElementSet.ID == targetElementSet) input = item;
            }

            if (output == null || input == null)
                return null;

            linkCount++;
            Link link = new Link(source, output.ElementSet, output.Quantity, target, input.ElementSet, input.Quantity,
                "Link" + linkCount + " " + sourceQuantity + " -> " + targetQuantity);

            foreach (string id in dataOperationIDs)
            {
                IDataOperation operation = null;
                for (int i = 0; i < output.DataOperationCount && operation == null; i++)
                {
                    if (output.GetDataOperation(i).ID == id) operation = output.GetDataOperation(i);
                }
                if (operation == null)
                    throw new System.ArgumentException("Data operation " + id + " not offered by " + sourceQuantity + "/" + sourceElementSet);
                link.AddDataOperation(operation);
            }
            return link;
        }
    }
}
