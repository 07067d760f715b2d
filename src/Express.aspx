<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Express.aspx.cs" Inherits="AutoDiscoverWeb.Express" %>
<!DOCTYPE html>
<html>
<head id="headExpress" runat="server">
    <title>Express</title>
</head>
<body>
    <form id="formDevList" runat="server">
        <p>
            <asp:Literal ID="projNameLiteral" runat="server" /> <asp:TextBox ID="projNameTextBox" runat="server" />
            <asp:Literal ID="nodeNameLiteral" runat="server" /> <asp:TextBox ID="nodeNameTextBox" runat="server" />
        </p>
        <h3><%= AspVCObjMsg_DeviceList %></h3>
        <table id="devTable" border="1">
            <tr><th></th><th><%= AspVCObjMsg_DeviceType %></th><th><%= AspVCObjMsg_DeviceName %></th><th><%= AspVCObjMsg_UnitNumber %></th><th><%= AspVCObjMsg_Address %></th><th><%= AspVCObjMsg_TagCount %></th></tr>
        </table>
        <p><asp:Literal ID="totalPointsLiteral" runat="server" />: <span id="totalPoints">0</span> / <%= WebAccessPointsLimit == "0" ? AspVCObjMsg_Unlimited : WebAccessPointsLimit %></p>
        <h3><%= AspVCObjMsg_COMsetting %></h3>
        <table id="comTable" border="1">
            <tr><th></th><th><%= AspVCObjMsg_COMportNumber %></th><th><%= AspVCObjMsg_State %></th></tr>
        </table>
        <h3><%= AspVCObjMsg_SNMPsetting %></h3>
        <table id="snmpTable" border="1">
            <tr><th></th><th><%= AspVCObjMsg_StartIP %></th><th><%= AspVCObjMsg_EndIP %></th><th><%= AspVCObjMsg_Port %></th></tr>
        </table>
        <p>
            <input type="hidden" name="Discover" id="Discover" />
            <input type="hidden" name="selectedComListData" id="selectedComListData" />
            <input type="hidden" name="selectedSnmpListData" id="selectedSnmpListData" />
            <input type="hidden" name="Apply" id="Apply" />
            <input type="hidden" name="selectedDevListData" id="selectedDevListData" />
            <button type="button" onclick="discover()"><%= AspVCObjMsg_Discover %></button>
            <button type="button" onclick="apply()"><%= AspVCObjMsg_Submit %></button>
            <span id="waiting"></span>
        </p>
    </form>
    <script>
        var devList = <%= DevListGridString %>;
        var comList = <%= ComListGridString %>;
        var snmpList = <%= SnmpListGridString %>;

        //one row a grid item, a check box first; editable cells write back into the item
        function fillTable(tableId, items, fields, editable) {
            var table = document.getElementById(tableId);
            items.forEach(function (item) {
                var row = table.insertRow(-1);
                row.insertCell(-1).innerHTML = '<input type="checkbox" onclick="countPoints()">';
                fields.forEach(function (field) {
                    var cell = row.insertCell(-1);
                    if (editable) {
                        var input = document.createElement('input');
                        input.value = item[field];
                        input.onchange = function () { item[field] = input.value; };
                        cell.appendChild(input);
                    } else {
                        cell.textContent = item[field];
                    }
                });
            });
        }

        function checkedItems(tableId, items) {
            var rows = document.getElementById(tableId).rows;
            return items.filter(function (item, i) { return rows[i + 1].cells[0].firstChild.checked; });
        }

        function countPoints() {
            var total = 0;
            checkedItems('devTable', devList).forEach(function (item) { total += parseInt(item.tagCount); });
            document.getElementById('totalPoints').textContent = total;
        }

        function postForm(fields, waitingText) {
            for (var name in fields) {
                document.getElementById(name).value = fields[name];
            }
            document.getElementById('waiting').textContent = waitingText;
            document.getElementById('formDevList').submit();
        }

        function discover() {
            postForm({ Discover: '1', selectedComListData: JSON.stringify(checkedItems('comTable', comList)), selectedSnmpListData: JSON.stringify(checkedItems('snmpTable', snmpList)) }, '<%= AspVCObjMsg_Discovering %>');
        }

        function apply() {
            postForm({ Apply: '1', selectedDevListData: JSON.stringify(checkedItems('devTable', devList)) }, '<%= AspVCObjMsg_Applying %>');
        }

        fillTable('devTable', devList, ['devType', 'devName', 'unitNum', 'addr', 'tagCount'], false);
        fillTable('comTable', comList, ['comPort', 'state'], false);
        fillTable('snmpTable', snmpList, ['startIP', 'endIP', 'portNum'], true);
    </script>
</body>
</html>
