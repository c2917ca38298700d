using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Customers;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Roles;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Shared;
using Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Customers;
using Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Shared;
using Fendalia.Plugin.Misc.EshopManagerApi.DTOs.Customers;
using Nop.Core.Domain.Customers;
using Nop.Services.Customers;

namespace Fendalia.Plugin.Misc.EshopManager.Services.Implementations.Customers;

/// <summary>
/// Implementuje správu zákazníků v rámci pluginu EshopManager.
/// Umožňuje pracovat se zákazníky nad rámec standardního CustomerService.
/// </summary>
public class EshopManagerCustomerService : IEshopManagerCustomerService
{
    // =================================================
    // 0) SAFETY LIMIT PRO CUSTOMER LISTING
    // =================================================
    // NOP vrací IPagedList<Customer>. Nastavujeme vysokou, ale konečnou hranici, aby se
    // eliminovaly OOM/timeouty, pokud někdy přijde extrémní počet zákazníků.
    private const int MaxCustomersLimit = 20000;

    private readonly ICustomerService _customerService;
    private readonly ICustomerRegistrationService _customerRegistrationService;

    // =================================================
    // ERP / EXTERNAL ID EDITABILITY
    // =================================================
    // Customer může být zamknutý, pokud existuje vazba ERP -> Nop:
    //   ExternalID = NOPCCustomerID
    private readonly IEshopManagerExternalErpEditabilityService _erpEditability;

    // Sdílená DB tabulka pro mapování ERP -> Nop.
    public const string CustomerExtenderTable = "FENDALIA_CustomerExtender";

    // Sloupec v Customer extender tabulce s čísly Nop Customer.Id.
    public const string CustomerExtenderCustomerIdCol = "NOPCCustomerID";

    // Sloupec v Customer extender tabulce s externím ERP ID.
    public const string CustomerExtenderErpIdCol = "ExternalID";

    /// <summary>
    /// Inicializuje službu pro práci se zákazníky.
    /// </summary>
    public EshopManagerCustomerService(
        ICustomerService customerService,
        ICustomerRegistrationService customerRegistrationService,
        IEshopManagerExternalErpEditabilityService erpEditability)
    {
        _customerService = customerService;
        _customerRegistrationService = customerRegistrationService;
        _erpEditability = erpEditability;
    }

    /// <summary>
    /// ÚČEL:
    /// Načte seznam zákazníků ze standardní nop databáze a převede je do aplikační reprezentace `CustomerResponseModel`.
    /// 
    /// Z důvodu interní logiky anonymních zákazníků vytvářených nopCommerce automaticky v pozadí 
    /// se zde iterace vyfiltruje pro účely Eshopmanageru na ty zákazníky, kteří mají vyplněný email a nejsou hosté.
    /// 
    /// Pro každého zákazníka se zároveň načítají jeho role.
    /// </summary>
    /// <returns>
    /// Asynchronní Task s List instancí obsahujícím registrované zákazníky (`CustomerResponseModel`).
    /// </returns>
    public async Task<List<CustomerResponseModel>> GetCustomersAsync()
    {
        // Only the first page is read, capped at MaxCustomersLimit rows. Guests and customers
        // without an e-mail still count toward that page, so the list can hold fewer than the cap
        // even when more registered customers exist.
        var customers = await _customerService.GetAllCustomersAsync(pageIndex: 0, pageSize: MaxCustomersLimit);
        var result = new List<CustomerResponseModel>();

        // Each customer costs separate IsGuest and role queries, so the work grows with the page
        // size.
        foreach (var c in customers)
        {
            // --- FILTRACE EXISTENTNÍCH ZÁKAZNÍKŮ ---
            // Nop periodicky vytváří "anonymní" session uživatele jako zákazníky bez registrace a emailu ("Guests")
            // Abychom je všechny nestahovali, rovnou je ignorujeme.
            if (string.IsNullOrWhiteSpace(c.Email))
                continue;

            // Ujištění: guest-customer zákazníci nejsou registrovaní zákazníci,
            // i kdyby měli email.
            if (await _customerService.IsGuestAsync(c))
                continue;

            // Uchovač rolí daného uživatele.
            var roles = await _customerService.GetCustomerRolesAsync(c);

            // Naplnění vnitřních databázových doménových entit tak, aby Frontend mohl bezpečně vykreslit uživatele.
            result.Add(new CustomerResponseModel
            {
                FirstName = c.FirstName,
                LastName = c.LastName,
                Username = c.Username,
                Email = c.Email,
                UserID = c.Id,
                CustomerName = c.Company,
                IsActive = c.Active,
                IsDeleted = c.Deleted,

                // Default: zákazník může být editován (až do ERP lock detekce).
                IsEditable = true,
                IsDeletable = true,

                IsSuccess = true,
                TwoFactorAuthKey = string.Empty,
                UserMS5ID = Guid.Empty,
                CustomerId = 0,
                IsTwoAuthEnabled = false,
                AribaIdentity = string.Empty,
                Eshop = string.Empty,

                // Pokud Roles jsou null, namísto zakopnutí NullReferenceException je
                // bezpečně nahradíme prázdným listem pro UI.
                Roles = roles?
                    .Select(r => new RoleModel
                    {
                        Id = r.Id,
                        Name = r.Name
                    })
                    .ToList()
                    ?? new List<RoleModel>()
            });
        }

        // ERP vazba se čte z Extender tabulky (FENDALIA_CustomerExtender).
        // Zákazníci s ERP vazbou nejsou editovatelní ani smazatelní.
        var customerNopIds = result
            .Select(x => x.UserID)
            .Where(x => x > 0)
            .Distinct()
            .ToList();

        // One batched lock lookup for all collected IDs, instead of one query per customer inside
        // the loop above. The IDs passed in are positive and de-duplicated.
        var lockedIds = await _erpEditability.LoadLockedIdsAsync(
            CustomerExtenderTable,
            CustomerExtenderCustomerIdCol,
            CustomerExtenderErpIdCol,
            customerNopIds);

        // With no locked IDs, every item keeps the defaults set above (editable and deletable), so
        // the loop is skipped.
        if (lockedIds.Count > 0)
        {
            foreach (var item in result)
            {
                // Editable and deletable share one flag: an ERP link blocks both, and no link
                // allows both.
                var isEditable = !lockedIds.Contains(item.UserID);
                item.IsEditable = isEditable;
                item.IsDeletable = isEditable;
            }
        }

        return result;
    }

    /// <summary>
    /// Aktualizuje existujícího zákazníka podle ID (Nop Customer ID).
    /// Heslo je volitelné – prázdné -> heslo se nemění, ostatní pole se updatují.
    /// </summary>
    public async Task<ResultModel> UpdateCustomerAsync(CustomerEditRequestModel request)
    {
        // Null requests and IDs of zero or below are rejected before any database call.
        if (request == null || request.Id <= 0)
            return new ResultModel { IsSuccess = false, Message = "Invalid request (Id)." };

        try
        {
            // Missing IDs return a failed result rather than throwing.
            var customer = await _customerService.GetCustomerByIdAsync(request.Id);
            if (customer == null)
                return new ResultModel { IsSuccess = false, Message = $"Customer Id={request.Id} nebyl nalezen." };

            // Guest-customer se neupravuje.
            if (await _customerService.IsGuestAsync(customer))
                return new ResultModel { IsSuccess = false, Message = "Guest customer nelze upravovat." };

            // ERP/External lock: pokud existuje ExternalID -> zákazník je zamčen.
            var lockedIds = await _erpEditability.LoadLockedIdsAsync(
                CustomerExtenderTable,
                CustomerExtenderCustomerIdCol,
                CustomerExtenderErpIdCol,
                new List<int> { request.Id });

            // A null result from the lock lookup is treated the same as "not locked".
            if (lockedIds != null && lockedIds.Contains(request.Id))
                return new ResultModel { IsSuccess = false, Message = "Zákazník je uzamčen (ERP) a nelze ho upravit." };

            // Apply editable fields
            customer.Username = (request.Username ?? string.Empty).Trim();
            // Active and Deleted are copied as sent, so the caller must send their current values
            // to leave them unchanged.
            customer.Active = request.IsActive;
            customer.Deleted = request.IsDeleted;

            // Persist customer fields first.
            await _customerService.UpdateCustomerAsync(customer);

            // Optional password change.
            // Leaving empty => password intentionally not changed.
            if (!string.IsNullOrWhiteSpace(request.Password))
            {
                // The false flag means the old password is not checked; this is an admin overwrite
                // keyed by the customer's e-mail.
                var changePasswordRequest = new ChangePasswordRequest(
                    customer.Email,
                    false,
                    PasswordFormat.Hashed,
                    request.Password);

                var changePasswordResult = await _customerRegistrationService.ChangePasswordAsync(changePasswordRequest);

                // A null result counts as a failure, the same as Success == false.
                if (changePasswordResult == null || !changePasswordResult.Success)
                {
                    // Each error becomes one segment joined by "; ", e.g. two errors give "a; b".
                    // With no error list, a generic message is used.
                    var message = changePasswordResult?.Errors != null
                        ? string.Join("; ", changePasswordResult.Errors)
                        : "Změna hesla selhala.";

                    // The customer fields were already saved above, so this failure reports
                    // partial success. Username, Active and Deleted stay changed while the
                    // password stays old.
                    return new ResultModel { IsSuccess = false, Message = $"Customer upraven, ale heslo se nepodařilo změnit: {message}" };
                }
            }

            // Reached only when the fields were saved and any requested password change succeeded.
            return new ResultModel { IsSuccess = true, Message = "Customer byl úspěšně upraven." };
        }
        catch (Exception ex)
        {
            // Any exception becomes a failed result carrying only ex.Message. If the exception
            // comes from the password step, the field update may already be persisted.
            return new ResultModel { IsSuccess = false, Message = "Chyba při update: " + ex.Message };
        }
    }
}
