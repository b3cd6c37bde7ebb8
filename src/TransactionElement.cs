using System;

using Sfs2X.Entities.Data;

using Item;

/// <summary>
/// Simplifies delegate calls for when a response is received.
/// Return a boolean, which allows code to continue execution.
/// </summary>
/// <param name="obj">The object to be applied when complete</param>
public delegate bool OnApplyHandler<in T>(T obj);

/// <summary>
/// Process the object before applying it. 
/// </summary>
/// <param name="obj">The object to be processed.</param>
/// <returns>Processed object.</returns>
public delegate T OnProcessHandler<T>(T obj);

/// <summary>
/// An element inside of a transaction.
/// </summary>
public abstract class TransactionElement
{
    // Actions that are supported for server-side processing
    public abstract string ElementType { get; }
    /// <summary>
    /// Receives the raw outcome object that the server returns for this element.
    /// </summary>
    public abstract bool Apply(ISFSObject obj);

    /// <summary>
    /// Internal. For serializing this transaction element into a single entry
    /// of the entire Transaction over the wire
    /// </summary>
    public virtual ISFSObject ToSFSObject()
    {
        SFSObject data = new SFSObject();
        // Every element carries "type", which CreateFromSFSObject reads back to choose the class.
        data.PutUtfString("type", ElementType);
        return data;
    }

    /// <summary>
    /// Is this transaction element is superceeded by the incoming transaction element
    /// </summary>
    public virtual bool IsSupersededBy(TransactionElement e)
    {
        // By default nothing supersedes an element, so duplicates pile up.
        return false;
    }

    /// <summary>
    /// Instantiates the TransactionElement service that closely matches the incoming ID for CreateTransactionElement
    /// </summary>
    public static TransactionElement CreateFromSFSObject(ISFSObject obj)
    {
        if (obj == null)
        {
            return null;
        }

        TransactionElement newElement;
        // Only these five types can be rebuilt from server outcomes. Any other type, including a
        // missing one, throws NotSupportedException.
        switch (obj.GetUtfString("type"))
        {
            case UpdateUserItemElement.Type:
                // Elements come from their managers, which supply the apply and process handlers.
                newElement = Item.ItemManager.Instance.CreateUpdateItemTransactionElement();
                break;

            case AddUserItemPackageElement.Type:
                newElement = Item.ItemManager.Instance.CreateAddPackageTransactionElement();
                break;

            case UpdateUserQuestElement.Type:
                newElement = QuestSystem.QuestManager.Instance.CreateUpdateQuestTransactionElement();
                break;

            case UpdateUserRoomElement.Type:
                newElement = InteractionSystem.Manager.PropManager.Instance.CreateUpdateRoomTransactionElement();
                break;

            case MembershipNeededPromptElement.Type:
                newElement = Singleton<GameCore>.Instance.CreateMembershipNeededTransactionElement();
                break;

            default:
                throw new NotSupportedException("Transaction element type " + obj.GetUtfString("type") + " is not supported");
        }

        return newElement;
    }
}
