/*
 * Lets the user pick an entry of another Picker on a separate page: the constructor copies that
 * picker's items and selection into cbPick, the Up, Down and search controls move the selection,
 * and Select writes the index back to the original picker before closing the page, while Back
 * closes it without changes.
 */
namespace MaintenanceLog.Views;

public partial class pickersearch : ContentPage
{
    /// <summary>
    /// The caller's picker, read when the page opens and written only by Select_Tapped.
    /// </summary>
    private Picker m_cbIn;

    public pickersearch(Picker cbIn)
    {
        
        InitializeComponent();
        m_cbIn = cbIn;
        BrandPage();


        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);

        foreach (var szItem in m_cbIn.Items)
        {
          cbPick.Items.Add(szItem);
        }
        // Copied after the items so the index points at the same entry.
        cbPick.SelectedIndex = m_cbIn.SelectedIndex;
    }    


    public void BrandPage()
    {
        btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnSelect.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnSelect.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnUp.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnUp.TextColor = Color.FromHex(App.mp.m_szTextColour);
        btnDown.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnDown.TextColor = Color.FromHex(App.mp.m_szTextColour);
    }

    private void Back_Tapped(object sender, EventArgs e)
    {
        Navigation.PopAsync();
    }

      private void Select_Tapped(object sender, EventArgs e)
    {
         m_cbIn.SelectedIndex = cbPick.SelectedIndex;
         Navigation.PopAsync();   
    }


    private void Up_Tapped(object sender, EventArgs e)
    {
        if (cbPick.SelectedIndex > 0)
        {
            cbPick.SelectedIndex--;
        }  
    }

     private void Down_Tapped(object sender, EventArgs e)
    {
        // With no selection (-1) Down moves to the first item; on an empty list Count - 1 is -1,
        // so nothing happens.
        if (cbPick.SelectedIndex < cbPick.Items.Count -1 )
        {
            cbPick.SelectedIndex++;
        }    
    }

    private void tbID_TextChanged(object sender, TextChangedEventArgs e)
    {
        int index = 0;
        foreach (var szItem in cbPick.Items) 
        {
            // Case-insensitive substring match: the first item containing the text is selected,
            // and with no match the selection stays unchanged.
            if (szItem.ToLower().IndexOf(tbID.Text.ToLower()) != -1)
            {
                cbPick.SelectedIndex = index;
                break;
            }
            index += 1;
        }
        
       
    }
}    
