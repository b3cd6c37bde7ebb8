/*
 * Holds only the label that PaymentPanel fills with the transaction id after a successful payment.
 */
using UnityEngine;

public class PaymentFeedbackPanel : UIGamePanel 
{
    public UILabel transactionId;
}
