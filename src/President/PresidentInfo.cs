/*
 * Draws one seat's name plate: nickname, rank, card count and the winner banner. Init places it by
 * seat index to match where GetPos lays out that seat's cards.
 */
using TMPro;
using UnityEngine;

namespace Card_Games.President
{
  public class PresidentInfo : PlayerInfo
  {
    [SerializeField] private TMP_Text _rank;

    [SerializeField] private GameObject _winner;
    [SerializeField] private TMP_Text _winnerText;

    [SerializeField] private TMP_Text _nbCards;

    private const float CardNumberPos = 97.5f;
    private const float EmotePos = 44.5f;
    /// <summary>
    /// x and y place the corner and centre plates, z the side plates of seats 4 and 5.
    /// </summary>
    private readonly Vector3 _infoPos = new Vector3(90f, 122.75f, 235.1f);

    /// <summary>
    /// The layout below flips child positions by negating them, so a second run would undo it; this
    /// flag limits it to one run.
    /// </summary>
    private bool _posInit;

    public void ToggleWinner(bool state, string rank)
    {
      _winner.gameObject.SetActive(state);
      _winnerText.text = rank;
    }
    public override void Init(params object[] args)
    {
      gameObject.SetActive(true);
      Nickname.text = (string) args[0];
      _rank.text = RankToString((PRank) args[1]);
      _nbCards.text = "0\nCards";
      if (_posInit)
      {
        return;
      }
      _posInit = true;
      var emotePos = EmoteObject.transform.localPosition;
      // Seats use the same mapping as the card layout; for example, seat 3 gets (-90, 122.75), at
      // the top-left.
      switch ((int) args[2])
      {
        case 0:
        case 2:
        case 6:
          var xMult = (int) args[2] == 0 ? -1 : (int) args[2] == 2 ? 1 : 0;
          transform.position = new Vector2(xMult * _infoPos.x, -_infoPos.y);
          EmoteObject.transform.localPosition = new Vector2(((int) args[2] == 2 ? -1 : (int) args[2] == 0 ? 1 : 0) * emotePos.x, emotePos.y);
          break;
        case 1:
        case 3:
        case 7:
          var xMult2 = (int) args[2] == 3 ? -1 : (int) args[2] == 1 ? 1 : 0;
          transform.position = new Vector2(xMult2 * _infoPos.x, _infoPos.y);
          EmoteObject.transform.localPosition = new Vector2(((int) args[2] == 3 ? 1 : (int) args[2] == 1 ? -1 : 0) * emotePos.x, -emotePos.y);
          // Top seats mirror the banner children and the card count vertically, so they sit on the
          // table side of the plate.
          foreach (var i in _winner.GetComponentsInChildren<Transform>())
          {
            i.localPosition = new Vector2(0, -i.localPosition.y);
          }
          _nbCards.transform.localPosition = new Vector2(0, -_nbCards.transform.localPosition.y);
          break;
        case 4:
        case 5:
          // Side seats put the emote and card count on the inner side, toward the table's centre.
          transform.position = new Vector2(((int) args[2] == 4 ? 1 : -1) * _infoPos.z, 0);
          EmoteObject.transform.localPosition = new Vector2(((int) args[2] == 4 ? -1 : 1) * EmotePos, 0);
          _nbCards.transform.localPosition = new Vector2((int) args[2] == 4 ? -CardNumberPos : CardNumberPos, 0);
          break;
      }
    }

    public void UpdateCards(int nbCards)
    {
      _nbCards.text = nbCards + "\nCards";
    }
    public void UpdateRank(PRank rank)
    {
      _rank.text = RankToString(rank);
    }

    private static string RankToString(PRank rank)
    {
      switch (rank)
      {
        case PRank.President:
          return "President";
        case PRank.VicePres:
          return "Vice President";
        case PRank.Minister:
          return "Minister";
        case PRank.Neutral:
          return "Neutral";
        case PRank.HigherScum:
          return "Higher Scum";
        case PRank.HighScum:
          return "High Scum";
        case PRank.Scum:
          return "Scum";
        default:
          return "Neutral";
      }
    }
    public override void Remove()
    {
      WhiteBorder.SetActive(false);
      _winner.SetActive(false);
      gameObject.SetActive(false);
      Nickname.text = "Name";
    }
    public override void ResetInfo()
    {
      ToggleTurnBorder(false);
      ToggleWinner(false, PRank.Neutral.ToString());
    }
  }
}
