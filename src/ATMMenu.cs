using UnityEngine.UI;

/// <summary>
/// The ATM: the bank balance, and deposits and withdrawals of the amount typed.
/// </summary>
public class ATMMenu : ListMenu
{
    public InputField amountField;
    public Text balanceLabel;

    public void UpdateBalance(int balance)
    {
        balanceLabel.text = "Balance $" + balance;
    }

    public void Deposit()
    {
        Send(SvPacket.Deposit);
    }

    public void Withdraw()
    {
        Send(SvPacket.Withdraw);
    }

    private void Send(byte packet)
    {
        int amount;
        int.TryParse(amountField.text, out amount);
        gameMan.clNetMan.SendToServer(Channel.Reliable, packet, amount);
    }
}
