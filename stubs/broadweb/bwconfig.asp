<!DOCTYPE html>
<!-- Stand-in for WebAccess's sign-in page. -->
<html>
<body>
    <form method="post" action="/Express.aspx">
        User name <input name="UserName" value="admin"> <button type="submit">Sign in</button>
    </form>
</body>
</html>
