/*
 * Defines a message carrying whether data can be updated, fixed at construction.
 */
namespace MitaNex.Mobile.Messages;

public class UpdateDataBtnMessage
{
    public UpdateDataBtnMessage(bool canUpdateData)
    {
        CanUpdateData = canUpdateData;
    }

    public bool CanUpdateData { get; }
}
