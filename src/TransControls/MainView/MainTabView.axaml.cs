/*
 * Hosts the main tab strip, which starts with a welcome tab and opens feature tabs on request by a
 * string key. showTab first looks for a tab whose Name equals the key and selects it, so each key
 * gives at most one tab through that method. Otherwise it builds the tab for one of five known
 * keys, attaches a right-click menu whose close item carries the same key in its Tag, then adds
 * and selects the tab. RemoveTabEvent reads that Tag back to find and remove the matching tab, so
 * Name and Tag must stay identical for each key.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Material.Icons;
using Material.Icons.Avalonia;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using RalmeRo.Models;
using RalmeRo.TransControls.Account;
using RalmeRo.TransControls.Customer;
using RalmeRo.TransControls.FastSend;
using RalmeRo.TransControls.Welcome;

namespace RalmeRo.TransControls.MainView;

public partial class MainTabView : UserControl
{
    public MainTabView()
    {
        InitializeComponent();

        // InitializeComponent loads the markup first, so the welcome tab is only added when the
        // markup declared no tabs of its own.
        if(MainTab.Items.Count == 0)
        {
            buildDefault();
        }
    }

    /// <summary>
    /// Adds the tab without checking for an existing one; a second call would give a second tab
    /// named WELCOME, and showTab would then select the first of them.
    /// </summary>
    public void buildDefault()
    {
        var welcomeTab = new TabItem
        {
            Header = "欢迎访问",
            Name = "WELCOME",
            Content = new WelcomeView()
        };

        MainTab.Items.Add(welcomeTab);
    }

    public void showTab(string tabName,
        ISukiDialogManager dialogManager,
        ISukiToastManager toastManager)
    {
        // Every TabItem checked before a match must have a non-null Name, because ToString is
        // called on it for each candidate.
        var selectTab = MainTab.Items
                               .OfType<TabItem>()
                               .FirstOrDefault(tc => tc.Name.ToString() == tabName);
        if (selectTab != null)
        {
            MainTab.SelectedItem = selectTab;
        }
        else
        {
            // Keys not listed here create nothing and leave the current selection unchanged.
            switch(tabName)
            {
                case "CUSTOMERLIST":

                    // The dialog and toast managers passed in are handed to the views that take
                    // them; the shop and order views are built without them.
                    var newCustomerTab = new TabItem
                    {
                        Header = "客户（备注）管理",
                        Name = "CUSTOMERLIST",
                        Content = new CustomerListView(dialogManager, toastManager)
                    };
                    var customerListMenu = new ContextMenu();
                    // Tag must equal the tab's Name exactly, because RemoveTabEvent finds the tab
                    // to remove by comparing this Tag with TabItem.Name.
                    var closeCustomerTabClickMenu = new MenuItem
                    {
                        Header = "关闭",
                        Name = "CloseCustomerTab",
                        Tag = "CUSTOMERLIST",
                        Icon = new MaterialIcon
                        {
                            Kind = MaterialIconKind.WindowClose
                        }
                    };
                    closeCustomerTabClickMenu.Click += RemoveTabEvent;
                    customerListMenu.Items.Add(closeCustomerTabClickMenu);
                    newCustomerTab.ContextMenu = customerListMenu;
                    
                    MainTab.Items.Add(newCustomerTab);
                    // Selecting right after adding makes the new tab the active one.
                    MainTab.SelectedItem = newCustomerTab;
                    break;

                case "FASTSENDLIST":

                    var fastsendTab = new TabItem
                    {
                        Header = "快速回复内容管理",
                        Name = "FASTSENDLIST",
                        Content = new FastSendListView(dialogManager, toastManager)
                    };

                    var closeFastsendTabClickMenu = new MenuItem
                    {
                        Header = "关闭",
                        Name = "CloseFastsendTab",
                        Tag = "FASTSENDLIST",
                        Icon = new MaterialIcon
                        {
                            Kind = MaterialIconKind.WindowClose
                        }
                    };
                    closeFastsendTabClickMenu.Click += RemoveTabEvent;

                    var fastSendListMenu = new ContextMenu();
                    fastSendListMenu.Items.Add(closeFastsendTabClickMenu);

                    fastsendTab.ContextMenu = fastSendListMenu;
                    
                    MainTab.Items.Add(fastsendTab);
                    MainTab.SelectedItem = fastsendTab;
                    break;

                case "ACCOUNTINFO":

                    var accountInfoTab = new TabItem
                    {
                        Header = "子账号管理",
                        Name = "ACCOUNTINFO",
                        Content = new AccountInfoView(dialogManager, toastManager)
                    };

                    var closeAccountTabClickMenu = new MenuItem
                    {
                        Header = "关闭",
                        Name = "CloseAccountTab",
                        Tag = "ACCOUNTINFO",
                        Icon = new MaterialIcon
                        {
                            Kind = MaterialIconKind.WindowClose
                        }
                    };
                    closeAccountTabClickMenu.Click += RemoveTabEvent;

                    var accountInfoMenu = new ContextMenu();
                    accountInfoMenu.Items.Add(closeAccountTabClickMenu);

                    accountInfoTab.ContextMenu = accountInfoMenu;

                    MainTab.Items.Add(accountInfoTab);
                    MainTab.SelectedItem = accountInfoTab;
                    break;

                case "ACCOUNTSHOPINFO":

                    // Same build pattern as the cases above: the Name here, the close item's Tag
                    // and the case label must all be the same string.
                    var memberShopTab = new TabItem
                    {
                        Header = "会员商城",
                        Name = "ACCOUNTSHOPINFO",
                        Content = new MemberShopView()
                    };

                    var closeShopTabClickMenu = new MenuItem
                    {
                        Header = "关闭",
                        Name = "CloseShopTab",
                        Tag = "ACCOUNTSHOPINFO",
                        Icon = new MaterialIcon
                        {
                            Kind = MaterialIconKind.WindowClose
                        }
                    };
                    closeShopTabClickMenu.Click += RemoveTabEvent;

                    var shopMenu = new ContextMenu();
                    shopMenu.Items.Add(closeShopTabClickMenu);

                    memberShopTab.ContextMenu = shopMenu;

                    MainTab.Items.Add(memberShopTab);
                    MainTab.SelectedItem = memberShopTab;
                    break;

                case "ACCOUNTORDERINFO":

                    var memberOrderTab = new TabItem
                    {
                        Header = "我的订单",
                        Name = "ACCOUNTORDERINFO",
                        Content = new MemberOrderView()
                    };

                    var closeOrderTabClickMenu = new MenuItem
                    {
                        Header = "关闭",
                        Name = "CloseOrderTab",
                        Tag = "ACCOUNTORDERINFO",
                        Icon = new MaterialIcon
                        {
                            Kind = MaterialIconKind.WindowClose
                        }
                    };
                    closeOrderTabClickMenu.Click += RemoveTabEvent;

                    var orderMenu = new ContextMenu();
                    orderMenu.Items.Add(closeOrderTabClickMenu);

                    memberOrderTab.ContextMenu = orderMenu;

                    MainTab.Items.Add(memberOrderTab);
                    MainTab.SelectedItem = memberOrderTab;
                    break;
            }
        }
    }

    private void RemoveTabEvent(
        object? sender,
        RoutedEventArgs e)
    {
        // The sender is the close MenuItem that this handler was attached to in showTab.
        var menuItem = sender as MenuItem;
        if (menuItem != null)
        {
            // Every close item built in showTab sets Tag; a MenuItem without one would throw on
            // ToString, since the null-forgiving operator only silences the compiler warning.
            var tabName = menuItem.Tag!.ToString();
            var removeTab = MainTab.Items
                                   .OfType<TabItem>()
                                   .FirstOrDefault(t => t.Name == tabName);
            // If no tab has that name, for example because it was already removed, nothing
            // changes.
            if (removeTab != null)
            {
                MainTab.Items.Remove(removeTab);
            }
        }
        else
        {
            // Reached only when the handler is raised by something other than a MenuItem; the tabs
            // are left as they are.
            QiLog.warn("Name is null!");
        }
    }
}
