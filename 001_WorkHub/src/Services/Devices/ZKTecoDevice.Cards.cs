/*
 * Reads and writes user card numbers on a connected device through the _zk SDK object, keyed by
 * employee code, storing exception messages in _lastError.
 */
using System;
using System.Collections.Generic;

namespace Work_Hub.Services.Devices;

public partial class ZKTecoDevice : IBiometricDevice, IDisposable
{
    public Dictionary<string, string> GetEmployeeCards()
    {
        var cards = new Dictionary<string, string>();
        // Returns an empty map when not connected; a failure partway through the loop returns the
        // cards gathered so far.
        if (!_connected || _zk == null) return cards;

        try
        {
            var employees = GetEmployees();
            foreach (var emp in employees)
            {
                string name, password; int privilege; bool enabled;
                if (!(bool)_zk.SSR_GetUserInfo(_machineNumber, emp.EmpCode, out name, out password, out privilege, out enabled)) continue;
                var cardNumber = "";
                // Takes no user argument, so it reads the card of the user just fetched by
                // SSR_GetUserInfo above.
                var success = (bool)_zk.GetStrCardNumber(out cardNumber);
                // A card of "0" counts as no card.
                if (success && !string.IsNullOrEmpty(cardNumber) && cardNumber != "0")
                {
                    cards[emp.EmpCode] = cardNumber.Trim();
                }
            }
        }
        catch (Exception ex)
        {
            _lastError = ex.Message;
        }

        return cards;
    }

    /// <summary>
    /// Push a card/badge number to a specific user
    /// </summary>
    public bool SetEmployeeCard(string empCode, string cardNumber)
    {
        if (!_connected || _zk == null) return false;

        try
        {
            _zk.DisableDevice(_machineNumber, true);
            string name, password; int privilege; bool enabled;
            // Keeps the existing name, password and privilege; an unknown code gets blank, enabled
            // defaults instead.
            if (!(bool)_zk.SSR_GetUserInfo(_machineNumber, empCode, out name, out password, out privilege, out enabled))
            {
                name = ""; password = ""; privilege = 0; enabled = true;
            }
            // The staged number is saved by the next SSR_SetUserInfo call.
            _zk.SetStrCardNumber(cardNumber);
            var success = (bool)_zk.SSR_SetUserInfo(_machineNumber, empCode, name, password, privilege, enabled);
            _zk.RefreshData(_machineNumber);
            _zk.EnableDevice(_machineNumber, true);
            return success;
        }
        catch (Exception ex)
        {
            _lastError = ex.Message;
            // Re-enables after a failure so the device is not left disabled, ignoring any further
            // error.
            try { _zk.EnableDevice(_machineNumber, true); } catch { }
            return false;
        }
    }
}
